// Stands in for the uniSWF Flash-UI renderer: the camera component that owns a stage.
using System;

namespace pumpkin.display
{
    public class MovieClipOverlayCameraBehaviour : UnityEngine.MonoBehaviour
    {
        public bool enableKeyboard;
        public bool processInputOnUpdate;

        [NonSerialized]
        private Stage m_stage;

        public Stage stage
        {
            get
            {
                if (m_stage == null)
                {
                    m_stage = new Stage { name = "stage" };
                }
                return m_stage;
            }
        }
    }
}
