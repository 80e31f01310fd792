/*
 * Turns raw touch or mouse input into per-frame gesture results: click, double click, drag, pinch
 * zoom and two-finger rotation. Each Update clears the result flags, samples the pointer into Pos,
 * TouchCount and a smoothed DeltaPos, and then runs the current state of a StateMachine. The
 * states Waiting, Click, Drag, MultiTouch, WaitingRelease and UIInUse set the flags and switch
 * states from TouchCount. Initialize must run before Update, because it supplies the configuration
 * and registers the states. A UI request sets a flag that Update checks after the state machine
 * has run, and it holds the manager in UIInUse until ExitUIInteractionState.
 */
using UnityEngine;
using GameRules;

public class InputManager : IInputManager
{
	[System.Serializable]
	public class MouseParams
	{
		public float RotationFactor = 1.0f;
		public float ZoomFactor = 1.0f;
	}

	[System.Serializable]
	public class InputConfiguration
	{
		public float TimeForValidation;
		public float MinDragDistance = 0.1f;
		public float MaxClickTime = 0.1f;
		public float PressClickTimeValidation = .25f;
		public float ZoomSpeed = 1.0f;
		public float RotationSpeed = 1.0f;
		public float DeltaDamping = 3.0f;
		public float DeltaPosBlend = 7.0f;
		public MouseParams mouseParams = new MouseParams();
	}
	
	private class MultiTouchVars
	{
		public float BaseMagnitude;
		public Vector2 LastPos = Vector2.zero;
		public Vector2 MultiTouchDir = Vector2.zero;
	}

	private class ClickVars
	{
		public float ContactTime;
		public float ReleaseTime;
		public int LastTouchCount;
		public int ClickCount;
		public Vector2 ContactPosition = Vector2.zero;
		public Vector2 InitialContactPosition = Vector2.zero;
	}
	
	enum InputStates
	{
		Waiting,
		Click,
		Drag,
		MultiTouch,
		UIInUse,
		WaitingRelease
	}

	public enum MouseButton
	{
		Left = 0,
		Right = 1,
	}

	/// <summary>
	/// The number of frames the pointer must stay still, or be newly pressed, before DeltaPos
	/// starts decaying toward zero.
	/// </summary>
	private const int MaxFrameCountResetDelta = 4;

	public bool HasClicked { get; private set; }
	public bool HasDoubleClicked { get; private set; }
	public bool IsDragging { get; private set; }
	public bool IsZooming { get; private set; }
	public bool IsRotating { get; private set; }
	public int TouchCount { get; private set; }
	
	public Vector2 LastClickPos { get; private set; }

	public Vector2 DeltaPos { get; private set; }
	public Vector2 DeltaPosRatio { get; private set; }
	public float ZoomSpeed { get; private set; }
	public float DeltaAngle { get; private set; }

	public Vector2 MultiTouchAveragePos { get; private set; }
	public Vector2 Pos { get; private set; }

	private Vector2 LastPos;
	private int DeltaPosResetCounter;

	public InputManager()
	{
		clickVars = new ClickVars();
		multiTouchVars = new MultiTouchVars();
		LastPos = Vector2.zero;
		m_inputManagerStateMachine = new StateMachine();
	}

	public InputConfiguration GetInputConfiguration
	{
		get { return m_inputConfiguration; }
		set { m_inputConfiguration = value; }
	}

	public void Initialize(InputConfiguration inputConfiguration)
	{
		m_inputConfiguration = inputConfiguration;
		ResetStates();
		InitializeStateMachine();
	}

	/// <summary>
	/// Clears the state machine, then Initialize resets the flags and registers every state again,
	/// ending in Waiting.
	/// </summary>
	public void Reset()
	{
		m_inputManagerStateMachine.Reset();
		Initialize(m_inputConfiguration);
	}

	private void InitializeStateMachine()
	{
		m_inputManagerStateMachine.Reset();
		m_inputManagerStateMachine.AddState((int)InputStates.Waiting, OnEnterState_Waiting, Update_Waiting, OnExitState_Waiting);
		m_inputManagerStateMachine.AddState((int)InputStates.WaitingRelease, OnEnterState_WaitingRelease, Update_WaitingRelease, OnExitState_WaitingRelease);
		m_inputManagerStateMachine.AddState((int)InputStates.Click, OnEnterState_Click, Update_Click, OnExitState_Click);
		m_inputManagerStateMachine.AddState((int)InputStates.Drag, OnEnterState_Drag, Update_Drag, OnExitState_Drag);
		m_inputManagerStateMachine.AddState((int)InputStates.MultiTouch, OnEnterState_MultiTouch, Update_MultiTouch, OnExitState_MultiTouch);
		m_inputManagerStateMachine.AddState((int)InputStates.UIInUse, OnEnterState_UIInUse, Update_UIInUse, OnExitState_UIInUse);
		m_inputManagerStateMachine.SetState((int)InputStates.Waiting);

	}

	/// <summary>
	/// Clears only the per-frame results; Pos, DeltaPos and the click and multi-touch variables
	/// carry over between frames.
	/// </summary>
	private void ResetStates()
	{ 
		HasClicked = false;
		HasDoubleClicked = false;
		IsDragging = false;
		IsZooming = false;
		IsRotating = false;

		TouchCount = 0;
		LastClickPos = Vector2.zero;
		ZoomSpeed = 0f;
		DeltaAngle = 0f;
	}


	[System.NonSerialized]
	private bool m_UIInUseStateRequested = false;

	/// <summary>
	/// Compares the squared pixel distance against a ratio of the monitor width; for example, a
	/// ratio of 0.1 at width 1920 allows 192 squared pixels, about 13.9 pixels.
	/// </summary>
	private bool ArePosNear(Vector2 posA, Vector2 posB, float magnitudeRatio)
	{
		if(Mathf.Abs((posA - posB).sqrMagnitude) <= (magnitudeRatio * Screen.currentResolution.width))
		{
			return true;
		}
		return false;
	}

	private bool IsUsingMouse()
	{
		// The mouse branch of UpdatePositions only runs when there are no touches, so a count
		// without touches means the count came from mouse buttons.
		if(TouchCount > 0 && Input.touchCount == 0)
		{
			return true;
		}
		return false;
	}

	private void UpdateDeltaPos()
	{
		// A zero LastPos means the pointer was released on the previous frame, so the first
		// pressed frame never counts as movement.
		if(Pos - LastPos == Vector2.zero || LastPos == Vector2.zero)
		{
			DeltaPosResetCounter++;
			if(DeltaPosResetCounter >= MaxFrameCountResetDelta)
			{
				// With DeltaPosBlend 7 at 60 fps, the blend factor is about 0.117, so DeltaPos
				// covers roughly 12% of the gap each frame.
				DeltaPos = Vector2.Lerp(DeltaPos, Vector2.zero, m_inputConfiguration.DeltaPosBlend * Time.deltaTime);
			}
		}
		else
		{
			DeltaPosResetCounter = 0;
			DeltaPos = Vector2.Lerp(DeltaPos, Pos - LastPos, m_inputConfiguration.DeltaPosBlend * Time.deltaTime);
		}
		DeltaPosRatio = DeltaPos / Screen.width;
	}
	
	private void UpdatePositions()
	{
		TouchCount = 0;
		Pos = Vector2.zero;
		bool isPressed = false;
		if (Input.touchCount > 0)
		{
			isPressed = true;
			TouchCount = Input.touchCount;
			Pos = Input.GetTouch(0).position;
			MultiTouchAveragePos = Pos;
			if(Input.touchCount > 1)
			{
				Vector2 touch2 = Input.GetTouch(1).position;
				MultiTouchAveragePos = Pos + ((touch2 - Pos)/2f);
			}
		}
		else if(Input.GetMouseButton((int)MouseButton.Left) || Input.GetMouseButton((int)MouseButton.Right))
		{
			isPressed = true;
			// The left button counts as one finger and the right button alone as two, which sends
			// right-button drags into MultiTouch; when both are held, left wins.
			TouchCount = Input.GetMouseButton((int)MouseButton.Left) ? 1 : 2;
			Pos = Input.mousePosition;
			MultiTouchAveragePos = Pos;
		}

		if(isPressed)
		{
			UpdateDeltaPos();
		}
		else
		{
			// A released pointer lets DeltaPos glide to zero at the DeltaDamping rate, which gives
			// drag motion some inertia.
			DeltaPos = Vector2.Lerp(DeltaPos, Vector2.zero, m_inputConfiguration.DeltaDamping * Time.deltaTime);
			DeltaPosRatio = DeltaPos / Screen.width;
		}

		// Stored even when it is zero, which UpdateDeltaPos reads as a fresh press.
		LastPos = Pos;
	}
	
	public void Update()
	{
		ResetStates();
		UpdatePositions();
		m_inputManagerStateMachine.Update();

		// This runs after the state machine, so the results of this frame are cleared again; only
		// TouchCount is restored, and the state is forced to UIInUse, where nothing sets any
		// flags.
		if(m_UIInUseStateRequested)
		{
			ResetStates();
			if (Input.touchCount > 0)
				TouchCount = Input.touchCount;
			else if(Input.GetMouseButton((int)MouseButton.Left) || Input.GetMouseButton((int)MouseButton.Right))
			{
				TouchCount = Input.GetMouseButton((int)MouseButton.Left) ? 1 : 2;
			}
			m_inputManagerStateMachine.SetState((int)InputStates.UIInUse);
		}
	}

	public void EnterUIInteractionState()
	{
		m_UIInUseStateRequested = true;
	}

	/// <summary>
	/// Does nothing unless the UIInUse state is already active, so a request that Update has not
	/// applied yet stays pending.
	/// </summary>
	public void ExitUIInteractionState()
	{
		if (m_inputManagerStateMachine.GetState() == (int)InputStates.UIInUse)
		{
			m_inputManagerStateMachine.SetState((int)InputStates.Waiting);
			m_UIInUseStateRequested = false;
			GUIManager.Instance.BroadcastStageUpToPages(null);
		}
	}

	#region UIInUse

	private void OnEnterState_UIInUse()
	{
	}

	private void Update_UIInUse()
	{

	}

	private void OnExitState_UIInUse()
	{
	}

	#endregion UIInUse

	#region Click
	
	private void OnEnterState_Click()
	{
		clickVars.ContactTime = 0.0f;
		clickVars.ReleaseTime = 0.0f;
		clickVars.ContactPosition = Vector2.zero;
		clickVars.ClickCount = 0;
		clickVars.LastTouchCount = 0;
	}

	private void CheckSwitchState_Click()
	{
		// Checked before LastTouchCount is updated, so a drag can only start once the finger has
		// been down for two frames in a row and has left the contact point.
		if(TouchCount > 1)
		{
			m_inputManagerStateMachine.SetState((int)InputStates.MultiTouch);
		}
		else if(TouchCount == 1 && clickVars.LastTouchCount == 1 && 
			!ArePosNear(clickVars.ContactPosition, Pos, m_inputConfiguration.MinDragDistance))
		{
			m_inputManagerStateMachine.SetState((int)InputStates.Drag);
		}
	}

	private void ValidClick()
	{
		// A second press that comes before the release wait has ended raises ClickCount to 2, so
		// the gesture ends as a double click.
		if (clickVars.ClickCount <= 1 )
		{
			HasClicked = true;
		}
		else
		{
			HasDoubleClicked = true;
		}
		LastClickPos = clickVars.ContactPosition;
	}

	private void Update_Click()
	{

		CheckSwitchState_Click();

		if (TouchCount == 1)
		{
			// A new press is detected by the count rising from zero since the previous frame,
			// which records the contact point for the drag test and LastClickPos.
			if(clickVars.LastTouchCount == 0)
			{
				clickVars.ClickCount++;
				clickVars.ContactPosition = Pos;
			}

			clickVars.ContactTime += Time.deltaTime;
			// A press held for PressClickTimeValidation (0.25 s by default) validates at once and
			// then waits for release, so holding on does not later register a drag or a second
			// click.
			if(clickVars.ContactTime >= m_inputConfiguration.PressClickTimeValidation)
			{
				clickVars.ContactTime = float.MinValue;
				ValidClick();

				m_inputManagerStateMachine.SetState((int)InputStates.WaitingRelease);
			}
		}
		else if(TouchCount == 0)
		{
			clickVars.ContactTime = 0.0f;
			clickVars.ReleaseTime += Time.deltaTime;

			// After release, the click is confirmed only once TimeForValidation has passed without
			// a new press, so a single click is reported late by that amount.
			if (clickVars.ReleaseTime >= m_inputConfiguration.TimeForValidation)
			{
				ValidClick();
				m_inputManagerStateMachine.SetState((int)InputStates.Waiting);
			}
		}
		
		clickVars.LastTouchCount = TouchCount;
	}

	private void OnExitState_Click()
	{

	}

	#endregion Click

	#region Drag

	private void OnEnterState_Drag()
	{
		// Starts from zero so movement from before the drag doesn't carry into the drag.
		DeltaPos = Vector2.zero;
		DeltaPosRatio = Vector2.zero;
	}

	private void CheckSwitchState_Drag()
	{
		if(TouchCount == 0)
		{
			m_inputManagerStateMachine.SetState((int)InputStates.Waiting);
		}
		else if(TouchCount > 1)
		{
			m_inputManagerStateMachine.SetState((int)InputStates.MultiTouch);
		}
	}

	private void Update_Drag()
	{

		CheckSwitchState_Drag();

		if(TouchCount == 1)
		{
			IsDragging = true;
		}
	}

	private void OnExitState_Drag()
	{

	}

	#endregion Drag

	#region MultiTouch

	private void OnEnterState_MultiTouch()
	{
		// Both the mouse and the touch paths compare each frame with the values stored here, so
		// zoom and rotation report change since the previous frame.
		multiTouchVars.LastPos = MultiTouchAveragePos;
		multiTouchVars.BaseMagnitude = 0.0f;
		multiTouchVars.MultiTouchDir = Vector2.zero;
		if (!IsUsingMouse())
		{
			// On retina displays distances are halved, which keeps pinch speed in line with
			// non-retina screens.
			multiTouchVars.BaseMagnitude = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position) / (GUIManager.IsRetinaDisplay() ? 2.0f : 1.0f);
			multiTouchVars.MultiTouchDir = Input.GetTouch(0).position - Input.GetTouch(1).position;
		}
	}
	
	private void CheckSwitchState_MultiTouch()
	{
		if(TouchCount == 1)
		{
			// Lifting one of two fingers goes to Drag, not Click, so ending a pinch cannot produce
			// a click.
			m_inputManagerStateMachine.SetState((int)InputStates.Drag);
		}
		else if(TouchCount == 0)
		{
			m_inputManagerStateMachine.SetState((int)InputStates.Waiting);
		}
	}

	private void UpdateMouseRotation()
	{
		IsRotating = true;
		Vector2 dir = multiTouchVars.LastPos - MultiTouchAveragePos;
		// Uses the whole cursor movement but takes the sign from x alone; for example, moving 5
		// pixels right gives dir (-5, 0) and an angle of -10 times RotationFactor.
		DeltaAngle = dir.magnitude * 2.0f;

		if(dir.x < 0.0f)
		{
			DeltaAngle = DeltaAngle * -1.0f;
		}

		DeltaAngle = DeltaAngle * m_inputConfiguration.mouseParams.RotationFactor;
		multiTouchVars.LastPos = MultiTouchAveragePos;
	}

	private void UpdateMouseZoom()
	{
		// Each scroll step gives a fixed speed of ZoomFactor times ZoomSpeed, and the sign follows
		// the wheel direction.
		if(Input.GetAxis("Mouse ScrollWheel") > 0.0f)
		{
			IsZooming = true;
			ZoomSpeed = m_inputConfiguration.mouseParams.ZoomFactor * m_inputConfiguration.ZoomSpeed;
		}
		else if(Input.GetAxis("Mouse ScrollWheel") < 0.0f)
		{
			IsZooming = true;
			ZoomSpeed = -1.0f * m_inputConfiguration.mouseParams.ZoomFactor * m_inputConfiguration.ZoomSpeed;
		}
	}

	private void UpdateTouchRotation()
	{
		IsRotating = true;
		Vector2 touchDir = Input.GetTouch(0).position - Input.GetTouch(1).position;
		DeltaAngle = Vector2.Angle(multiTouchVars.MultiTouchDir, touchDir) * m_inputConfiguration.RotationSpeed;

		// The previous finger vector turned 90 degrees counterclockwise; a non-positive dot
		// product makes the unsigned angle from Vector2.Angle negative, marking a clockwise turn.
		Vector2 normal = new Vector2(multiTouchVars.MultiTouchDir.y * -1.0f, multiTouchVars.MultiTouchDir.x);
		float dotNormal = Vector2.Dot(normal, touchDir);
		if(dotNormal <= 0.0f)
		{
			DeltaAngle = DeltaAngle * -1.0f;
		}

		multiTouchVars.MultiTouchDir = touchDir;
	}

	private void UpdateTouchZoom()
	{
		IsZooming = true;
		float magnitude = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
		if(GUIManager.IsRetinaDisplay())
		{
			magnitude = magnitude / 2.0f;
		}
		float delta = magnitude - multiTouchVars.BaseMagnitude;
		multiTouchVars.BaseMagnitude = magnitude;
		// For example, fingers spreading 30 pixels in one frame at ZoomSpeed 1 and 60 fps give
		// 0.5; the clamp keeps the value within -1 to 1.
		ZoomSpeed = Mathf.Clamp((delta * m_inputConfiguration.ZoomSpeed) * Time.deltaTime, -1.0f, 1.0f);
	}
	
	private void Update_MultiTouch()
	{
		CheckSwitchState_MultiTouch();

		if(TouchCount >= 2)
		{
			if(IsUsingMouse())
			{
				UpdateMouseRotation();
				UpdateMouseZoom();
			}
			else
			{
				UpdateTouchRotation();
				UpdateTouchZoom();
			}
		}
	}

	private void OnExitState_MultiTouch()
	{
	}

	#endregion MultiTouch

	#region Waiting

	private void OnEnterState_Waiting()
	{
	}

	private void CheckSwitchState_Waiting()
	{
		if (TouchCount == 1)
		{
			m_inputManagerStateMachine.SetState((int)InputStates.Click);
		}
		else if (TouchCount >= 2)
		{
			m_inputManagerStateMachine.SetState((int)InputStates.MultiTouch);
		}
	}

	private void Update_Waiting()
	{
		CheckSwitchState_Waiting();
	}

	private void OnExitState_Waiting()
	{
	}

	#endregion Waiting

	#region WaitingRelease
	
	private void OnEnterState_WaitingRelease()
	{
	}

	private void Update_WaitingRelease()
	{
		// Waits for every finger or button to be released before watching for a new gesture.
		if (TouchCount == 0)
		{
			m_inputManagerStateMachine.SetState((int)InputStates.Waiting);
		}
	}

	private void OnExitState_WaitingRelease()
	{

	}

	#endregion WaitingRelease

	private StateMachine m_inputManagerStateMachine;
	private InputConfiguration m_inputConfiguration;
	private ClickVars clickVars;
	private MultiTouchVars multiTouchVars;
}
