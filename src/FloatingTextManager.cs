/*
 * Queues floating text messages per world position and plays at most one at a time for each
 * position, reusing finished FloatingText objects. The display methods build a FloatingMessage and
 * queue it under a position; for units, that position is the centre of their hexagon. Each frame,
 * Update dequeues the next message for every position marked available, marks that position busy
 * and starts the animation. A position stays busy until SetAnimIsOver is called for it, and that
 * call drops the position's entries once its queue is empty. Texts whose message sets pauseAnim
 * are kept so they can be ended together later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FloatingTextManager : MonoBehaviour, UpdatedManager 
{
    // A vector3 is linked to one unit
    private Dictionary<Vector3, Queue<FloatingMessage>> m_unitMessageQueue = new Dictionary<Vector3, Queue<FloatingMessage>>();
    // A vector3 is linked to one unit
    private Dictionary<Vector3, bool> m_unitAvailable = new Dictionary<Vector3, bool>();

    private List<FloatingText> m_floatingTextList = new List<FloatingText>();

    private List<FloatingText> m_pausedMessages = new List<FloatingText>();

    public bool HasRegister { get; private set; }

    public void Initialize()
    {
        m_floatingTextList.Clear();
        m_unitAvailable.Clear();
        m_unitMessageQueue.Clear();
    }

    public void Update()
    {
        if (m_unitMessageQueue.Count > 0)
        {
            foreach (KeyValuePair<Vector3, Queue<FloatingMessage>> pair in m_unitMessageQueue)
            {
                // Only one message per position is started per frame, and a busy position is
                // skipped until its animation reports the end.
                if (m_unitAvailable[pair.Key] && pair.Value.Count > 0)
                {
                    m_unitAvailable[pair.Key] = false;
                    PlayAnim((new KeyValuePair<Vector3, FloatingMessage>(pair.Key, pair.Value.Dequeue())));
                }
            }
        }
    }

    public void SetAnimIsOver(Vector3 textPosition)
    {
        m_unitAvailable[textPosition] = true;

        // The queue entry must still exist here. Keeping the entry while messages wait makes the
        // next Update start the following one.
        if (m_unitMessageQueue[textPosition].Count <= 0)
        {
            m_unitAvailable.Remove(textPosition);
            m_unitMessageQueue.Remove(textPosition);
        }
    }

    private FloatingText GetFloatingText(KeyValuePair<Vector3, FloatingMessage> pair)
    {
        FloatingText text = null;

        if (m_floatingTextList.Count > 0)
        {
            foreach (FloatingText floatingText in m_floatingTextList)
            {
                // Reuses the first text whose animation is over before growing the pool.
                if (floatingText.IsOver)
                {
                    text = floatingText;
                    break;
                }
            }
        }

        if (text == null)
        {
            GameObject floatingTextGO = Instantiate(Resources.Load("Prefabs/FloatingText")) as GameObject;
            // For position (3.5, 2, 0), this name is "FloatingText3.5_2".
            floatingTextGO.name = "FloatingText" + pair.Key.x + "_" + pair.Key.y;

            text = floatingTextGO.GetComponent<FloatingText>();
            m_floatingTextList.Add(text);
        }

        return text;
    }

    private void PlayAnim(KeyValuePair<Vector3, FloatingMessage> pair)
    {
        FloatingText text = GetFloatingText(pair);
        
        if(pair.Value.pauseAnim)
        {
            // The text is recorded before Initialize, so a later Delete or Finish call reaches it.
            m_pausedMessages.Add(text);
        }

        text.Initialize(pair.Value, pair.Key);
    }

    private void AddMessageInQueue(KeyValuePair<Vector3, FloatingMessage> pair)
    {
        Queue<FloatingMessage> messageQueue = null;

        if(m_unitMessageQueue.TryGetValue(pair.Key, out messageQueue))
        {
            // The availability flag is left as it is, so a busy position plays this message only
            // after the current one ends.
            messageQueue.Enqueue(pair.Value);
            Debug.Log("[AddMessageInQueue] " + pair.Key.x + " " + pair.Key.y  + "  " + messageQueue.Count);
        }
        else
        {
            messageQueue = new Queue<FloatingMessage>();
            messageQueue.Enqueue(pair.Value);
            m_unitMessageQueue.Add(pair.Key, messageQueue);
            // A new position starts as available, so the next Update plays this message.
            m_unitAvailable.Add(pair.Key, true);
        }
    }

    public void DisplayMessageAtCoord(string messageFirst, string messageSecond, Vector3 textPosition, Color color, bool pauseAnim = false)
    {
        FloatingMessage message = new FloatingMessage();

        message.color = color;
        message.messageFirst = messageFirst;
        message.messageSecond = messageSecond;
        message.pauseAnim = pauseAnim;

        AddMessageInQueue(new KeyValuePair<Vector3, FloatingMessage>(textPosition, message));
    }

    public void DisplayMessageOnUnit(string message, string messageSecond, GameRules.StackLogic stack, Color color)
    {
        // A stack with no units shows no message.
        if (stack.Units.Count > 0)
        {
            // Displays message on the center of the hexagon
            Vector3 textPosition = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(stack.GetCoordinates()).gameObject.transform.position;

            DisplayMessageAtCoord(message, messageSecond, textPosition, color);
        }
    }
    
    public void DisplayMessageOnUnit(string message, string messageSecond, UnitStack stack, Color color)
    {
        DisplayMessageOnUnit(message, messageSecond, stack.LogicStack, color);
        
    }

    public void DisplayMessageOnUnit(string message, string messageSecond, GameRules.UnitData unit, Color color)
    {
        // Displays message on the center of the hexagon
        Vector3 textPosition = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(unit.Coordinates).gameObject.transform.position;

        DisplayMessageAtCoord(message, messageSecond, textPosition, color);
    }

    public void DeletePausedMessage()
    {
        foreach (FloatingText mess in m_pausedMessages)
        {
            // Ends each paused text through its end handler. FinishPausedMessage calls finishAnim
            // instead, and both then empty the list.
            mess.OnAnimEnd(null);
        }
        m_pausedMessages.Clear();
    }

    public void FinishPausedMessage()
    {
        foreach (FloatingText mess in m_pausedMessages)
        {
           mess.finishAnim();
        }
        m_pausedMessages.Clear();
    }

    public bool IsQueueMessageEmpty()
    {
        bool queueEmpty = true;
        // Returns true when nothing is waiting, even if last messages are still animating, since
        // their queues are already empty.
        foreach (KeyValuePair<Vector3, Queue<FloatingMessage>> item in m_unitMessageQueue)
        {
            if (item.Value.Count > 0)
            {
                queueEmpty = false;
                break;
            }
        }

        return queueEmpty;
    }
} 
