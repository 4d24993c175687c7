// Stand-in for UnityEngine.InputSystem.UI.InputSystemUIInputModule (Input System package).
// What it does: keeps its settings; AssignDefaultActions gives it a default (empty) action asset and a
// "UI/Point" action reference.
// What it does not do: reads no device and sends no UI event (pointer, navigation, submit/cancel);
// callers send UI events with ExecuteEvents.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        [SerializeField]
        private bool m_DeselectOnBackgroundClick = true;

        [SerializeField]
        private InputActionAsset m_ActionsAsset;

        [SerializeField]
        private InputActionReference m_PointAction;

        /// <summary>Whether a click on no UI object clears the selection (kept only).</summary>
        public bool deselectOnBackgroundClick
        {
            get => m_DeselectOnBackgroundClick;
            set => m_DeselectOnBackgroundClick = value;
        }

        public InputActionAsset actionsAsset
        {
            get => m_ActionsAsset;
            set => m_ActionsAsset = value;
        }

        public InputActionReference point
        {
            get => m_PointAction;
            set => m_PointAction = value;
        }

        /// <summary>Assigns the default UI actions: a default asset and its point action.</summary>
        public void AssignDefaultActions()
        {
            InputActionAsset asset = ScriptableObject.CreateInstance<InputActionAsset>();
            asset.name = "DefaultInputActions";
            InputActionReference pointRef = ScriptableObject.CreateInstance<InputActionReference>();
            pointRef.name = "UI/Point";
            m_ActionsAsset = asset;
            m_PointAction = pointRef;
        }
    }
}
