// Stands in for the uniSWF Flash-UI renderer: the display list. The SWF art is missing, so a clip made
// from a symbol is a blank placeholder whose named children are made when first asked for.
using System.Collections.Generic;
using pumpkin.events;

namespace pumpkin.display
{
    public class DisplayObject : EventDispatcher
    {
        public string name { get; set; }
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }
        public float scaleX { get; set; } = 1f;
        public float scaleY { get; set; } = 1f;
        public float alpha { get; set; } = 1f;
        public bool visible { get; set; } = true;
        public DisplayObjectContainer parent { get; internal set; }

        protected override EventDispatcher BubbleParent { get { return parent; } }
    }

    public class DisplayObjectContainer : DisplayObject
    {
        private readonly List<DisplayObject> m_children = new List<DisplayObject>();

        public int numChildren { get { return m_children.Count; } }

        public DisplayObject addChild(DisplayObject child)
        {
            return addChildAt(child, child.parent == this ? m_children.Count - 1 : m_children.Count);
        }

        public DisplayObject addChildAt(DisplayObject child, int index)
        {
            if (child.parent != null)
            {
                child.parent.removeChild(child);
            }
            m_children.Insert(index, child);
            child.parent = this;
            return child;
        }

        public DisplayObject removeChild(DisplayObject child)
        {
            if (m_children.Remove(child))
            {
                child.parent = null;
            }
            return child;
        }

        public DisplayObject removeChildAt(int index)
        {
            return removeChild(m_children[index]);
        }

        public void removeAllChildren()
        {
            while (m_children.Count > 0)
            {
                removeChildAt(m_children.Count - 1);
            }
        }

        // True for this object itself and anything below it.
        public bool contains(DisplayObject child)
        {
            for (DisplayObject o = child; o != null; o = o.parent)
            {
                if (o == this)
                {
                    return true;
                }
            }
            return false;
        }

        public DisplayObject getChildAt(int index)
        {
            return m_children[index];
        }

        public DisplayObject getChildByName(string name)
        {
            return m_children.Find(c => c.name == name);
        }
    }

    public class Sprite : DisplayObjectContainer
    {
    }

    public class MovieClip : Sprite
    {
        public float srcWidth { get; set; }
        public string currentLabel { get; private set; }

        public MovieClip()
        {
        }

        public MovieClip(string symbol)
        {
            name = symbol.Substring(symbol.LastIndexOf(':') + 1);
        }

        // The named child, made as a blank T when the (missing) art has none yet.
        public T getChildByName<T>(string name) where T : DisplayObject, new()
        {
            DisplayObject child = getChildByName(name);
            if (child == null)
            {
                child = addChild(new T { name = name });
            }
            return child as T;
        }

        public void gotoAndStop(string label)
        {
            currentLabel = label;
        }
    }

    // The root of a camera's display list; its size is the screen's.
    public class Stage : DisplayObjectContainer
    {
        public float stageWidth { get { return UnityEngine.Screen.width; } }
        public float stageHeight { get { return UnityEngine.Screen.height; } }
    }
}

namespace pumpkin.text
{
    public class TextField : pumpkin.display.DisplayObject
    {
        public string text { get; set; } = "";
    }
}
