using UnityEngine;
using System;
using Melvezo;

/// <summary>
/// 지도에서 스테이지 사이를 이동하는 탈것
/// </summary>
public class MapVehicle : MonoBehaviour {
	//const
	private const float TURN_TIME = 0.5f;	//방향이 바뀌는데 걸리는 시간
	private const float MOVE_OFF_TIME = 0.8f;

	/// <summary>기본 이동 시간</summary>
	private const float MOVE_SPEED_CORRECTION = 6.5f;
	
	//const
	
	//member
	
	private RageCurve _rageCurve;
	
	private float _hoveringTimer;

	private float _moveTime;
	private float _tweenTime;
	public Vector3 _targetPosition;
	/// <summary>
	/// Held from StartMove until StopMove; the unlock is requested with a 0.5 delay, so stage
	/// buttons stay locked briefly after arrival or relocation.
	/// </summary>
	private MapUIController.OneLockStageButton _stageMoveButtonLock = new MapUIController.OneLockStageButton();
	public enum VehicleType {
		Airplane,
		Train	//not implemented, yet
	}
	private VehicleType _vehicleType;

	/// <summary>
	/// A stop on the map: a stage marker, or its TicketPoint child when ticketPoint is set. Two
	/// locates are equal only if both fields match.
	/// </summary>
	public struct StageLocate {
		public int stageIndex;
		public bool ticketPoint;

		public StageLocate(int index, bool ticket)
		{
			stageIndex = index;
			ticketPoint = ticket;
		}

		public bool IsSame(StageLocate rhs)
		{
			return stageIndex == rhs.stageIndex && ticketPoint == rhs.ticketPoint;
		}
	}
	private StageLocate _destinationLocate;
	private StageLocate _originLocate;

	/// <summary>이동 시작시 사용한 시간, 스테이지에 기본동작에서 완료되는 시간을 계산하는데 쓰이거나, 이동도 직접적으로 영향을 줌</summary>
	private float _moveTimeBy;
	private bool _directionFlip = true;
	private Vector2 _moveOffset;
	//member

	private MapVehicle()
	{
		// Origin and destination start equal, so a fresh vehicle reports isMove as false and
		// AdvanceMove does nothing until StartMove.
		originLocate = new StageLocate(1, false);
		destinationLocate = new StageLocate(1, false);
	}
	
	public VehicleType vehicleType { get {return _vehicleType;} private set {_vehicleType = value;} }
	
	public StageLocate originLocate { get {return _originLocate;} private set {_originLocate = value;} }
	
	public StageLocate destinationLocate { get {return _destinationLocate;} private set {_destinationLocate = value;} }

	/// <summary>
	/// Moving is defined purely as origin differing from destination; StopMove ends a move by
	/// copying destination into origin.
	/// </summary>
	public bool isMove {
		get {
			return !(originLocate.IsSame(destinationLocate));
		}
	}

	public Vector2 moveOffset {
		get {
			return _moveOffset;
		}
		set {
			_moveOffset = value;
		}
	}

	// static
	public static MapVehicle Instantiate(VehicleType vehicle_type, Transform parent = null)
	{
		GameObject obj = null;
		MapVehicle vehicle = null;
		switch (vehicle_type) {
		case VehicleType.Airplane:
			obj = Repository.Instantiate(PREF_AIRPLANE) as GameObject;
			break;
		default:
			throw new Exception("not implemented, yet");
		}

		vehicle = obj.GetComponent<MapVehicle>();
		vehicle.vehicleType = vehicle_type;

		if (parent != null) {
			obj.transform.parent = parent;
			obj.transform.localPosition = Vector3.zero;
		}

		return vehicle;
	}
	
	// message
	public class Arrived : MessageBase {
		public int from;
		public int to;
		public bool ticket;
	}
	
	public class Started : MessageBase {
		public int from;
		public int to;
		public bool ticket;
	}
	
	// method
	public void Locate(int index, bool ticket)
	{
		StageLocate pos = new StageLocate(index, ticket);
		Vector3? position = FindStagePosition(pos);
		if (position == null) {
			return;
		}

		StopMove();

		_targetPosition = (Vector3)position;
		_destinationLocate = new StageLocate(index, ticket);
		_originLocate = _destinationLocate;

		UpdatePosition(false);
	}
	
	/// <summary>
	/// Duration is in seconds before the buff reduction. With no resolvable destination nothing
	/// happens and no event fires.
	/// </summary>
	public void StartMove(int destination, bool ticket, float duration = MOVE_SPEED_CORRECTION)
	{
		StageLocate orig = _originLocate;
		StageLocate dest = new StageLocate(destination, ticket);

		Vector3? origPos = FindStagePosition(orig);
		Vector3? destPos = FindStagePosition(dest);
		if (destPos == null) {
			return;
		}

		//목적지가 원위치일 경우에는 이동 없이 도착
		if (origPos == null || duration < 0.01f || orig.IsSame(new StageLocate(destination, ticket))) {
			_destinationLocate = dest;
			InvokeArrivalEvent();

			Locate(destination, ticket);
			return;
		}

		// Snaps to the origin first, ending any move in progress, so the curve always starts from
		// a resting vehicle.
		Locate(orig.stageIndex, orig.ticketPoint);

		Vector3 origPosPrev;
		Vector3 origPosNext;
		FindStageTangents(orig, out origPosPrev, out origPosNext);
		Vector3 destPosPrev;
		Vector3 destPosNext;
		FindStageTangents(dest, out destPosPrev, out destPosNext);


		Vector3[] pos = {(Vector3)origPos, (Vector3)destPos};
		Vector3[] tan = {origPosPrev, origPosNext, destPosPrev, destPosNext};
		bool[] usedTan = {true, true};
		float[] mag = {1f, 1f};
		
		_rageCurve = new RageCurve(pos, tan, usedTan, mag);

		_originLocate = orig;
		_destinationLocate = dest;

		_moveTime = duration;
		_moveTimeBy = Time.timeSinceLevelLoad;

		//버프 효과에 따라 이동 시간을 줄임
		_moveTime /= 1f + WaterToss.BuffEffectBuffer.Instance.AirplaneSpeed * 0.01f;	// 0.01f = percent

		MasterAudio.PlaySound("Airplane_Move", 1f, null, Mathf.Max(0f, 0.3f), null, false);

		InvokeStartEvent();

		// 스테이지 잠금
		if (_stageMoveButtonLock.Lock("Vehicle StartMove"))
		{
			GameSystem.Dispatch(new MapUIController.StageClearedLockUnlock());
		}
	}
	// method
	
	// unity event
	void Start () {
	}
	
	/// <summary>
	/// Direction must follow the move so UpdatePosition compares against this frame's target; hover
	/// runs first so the wave is current.
	/// </summary>
	void Update () {
		AdvanceHover();
		AdvanceMove();
		AdvanceDirection();
		UpdatePosition(true);
	}
	// unity event
		
	// implementation
	Vector3 ComputeLocalPos(Vector3 org)
	{
		const float WAVE_RATE = 0.15f;	// 최대진폭 2D가로사이즈의 15%

		// Vertical bob with a period of about 3.3 s (0.3 Hz); amplitude scales with moveOffset.y,
		// so a zero y offset means no bob.
		var x = Mathf.Sin( 2f * 0.3f * Mathf.PI * _hoveringTimer ) * moveOffset.y * WAVE_RATE;
		org.x += moveOffset.x;
		org.y += moveOffset.y + x;

		return org;
	}
	
	void AdvanceHover()
	{
		_hoveringTimer += Time.deltaTime;
	}
	
	void AdvanceMove()
	{
		if (!isMove) {
			return ;
		}
		
		float delta = Time.timeSinceLevelLoad - _moveTimeBy;
		
		//이동시간을 다 사용했거나 오버플로우에 의한 시간 증감일 경우 이동 종료
		if (_moveTime <= delta || delta < 0f) {
			Vector3? position = FindStagePosition(destinationLocate);
			_targetPosition = position ?? _targetPosition;	//완료시점의 position이 무효할 경우 그냥 그대로 유지.

			InvokeArrivalEvent();

			StopMove();

			return ;
		}

		//이동시간이 충분하면 출발 전에 잠시 대기
		if (0.801f <= _moveTime && delta + 0.001f <= MOVE_OFF_TIME) {
			return;
		}

		float normalized_delta;
		if (0.801f <= _moveTime) {
			normalized_delta = (delta - MOVE_OFF_TIME) / (_moveTime - MOVE_OFF_TIME);
		}
		else {
			normalized_delta = delta / _moveTime;
		}

		normalized_delta = Mathf.SmoothStep(0f, 1f, normalized_delta);
		
		//곡선의 마지막 구간을 넘지 않도록 범위를 보정
		normalized_delta *= (float)(_rageCurve.points.Length - 1) / _rageCurve.points.Length;
		
		_targetPosition = _rageCurve.GetPoint(normalized_delta);
	}
	
	void AdvanceDirection()	////방향 전환, elapsedTime 0이 진행한 방향, TURN_TIME, 반대 방향
	{
		if (_tweenTime == 0f)
			return ;
		
		_tweenTime -= Time.deltaTime;
		if (_tweenTime < 0.001f) {
			_tweenTime = 0f;
			transform.localRotation = Quaternion.Euler(0f, _directionFlip ? 0f : 180f, 0f);
			return ;
		}
		
		// theta goes from 180 to 0 as _tweenTime runs out, so a flip takes TURN_TIME (0.5 s).
		float theta = 180f * _tweenTime / TURN_TIME;
		
		//쿼터니언 회전 계산시 180도 방향 전환시 문제가 생겨 짧은 루트로 회전하지 않는 문제로 오일러 각도를 응용
		transform.localRotation
			= Quaternion.Euler(0f, _directionFlip ? theta : (180f - theta), 0f);
	}
	
	/// <summary>_targetPosition 멤버 변수를 현재의 포지션으로 설정</summary>
	void UpdatePosition(bool useDirectionEffect)
	{
		Vector3 prevPos = transform.localPosition;
		
		Vector3 position = ComputeLocalPos(_targetPosition);
		position.z = prevPos.z;
		transform.localPosition = position;
		
		// Skips sub-0.0001 horizontal jitter. The flag is turned only when the horizontal
		// direction disagrees with it; starting from TURN_TIME - _tweenTime reverses a
		// half-finished turn from where it stands.
		if (useDirectionEffect
			&& 0.0001f < Mathf.Abs(position.x - prevPos.x)
			&& _directionFlip != prevPos.x < position.x)  {
			_tweenTime = TURN_TIME - _tweenTime;
			_directionFlip = !_directionFlip;
		}
	}
	
	void StopMove()
	{
		if (!isMove)
			return ;
		
		_originLocate = destinationLocate;
		
		_stageMoveButtonLock.Unlock(0.5f, "Vehicle StopMove");
	}
	
	Vector3? FindStagePosition(StageLocate locate) {
		// Stage objects are named with three digits: index 7 becomes "Stage007".
		string stage_path = string.Format("Stage{0:D3}", locate.stageIndex);

		//스테이지 오브젝트가 파괴된 상황일 수 있으므로 명시적으로 검사한다.
		GameObject stageObj = GameObjectEx.Find("MapRoot", stage_path);
		if (stageObj == null) {
			return null;
		}

		if (locate.ticketPoint) {
			GameObject ticketPoint = stageObj.GetChildByName("TicketPoint");
			
			return stageObj.transform.localPosition + ticketPoint.transform.localPosition;

		} else {
			return stageObj.transform.localPosition;
		}
	}

	bool FindStageTangents(StageLocate locate, out Vector3 a, out Vector3 b) {
		string path = string.Format("Stage{0:D3}", locate.stageIndex);

		a = Vector3.zero;
		b = Vector3.zero;
		
		GameObject stageObj = GameObjectEx.Find("MapRoot", path);
		if (stageObj == null) {
			return false;
		}
		
		if (locate.ticketPoint) {
			GameObject ticketPoint = stageObj.GetChildByName("TicketPoint");

			MapTicketPointSetup setup = ticketPoint.GetComponent<MapTicketPointSetup>();
			if (setup == null)
				return false;
			
			a = setup.prevPosition;
			b = setup.nextPosition;
		} else {
			MapStageSetup setup = stageObj.GetComponent<MapStageSetup>();
			if (setup == null)
				return false;
			
			// Plain stages hand their tangents in next/prev order while ticket points use
			// prev/next; the order fills RageCurve's tangent slots.
			a = setup.nextPosition;
			b = setup.prevPosition;
		}
		
		return true;
	}
	
	void InvokeArrivalEvent()
	{
		Arrived arrived = new Arrived();
		arrived.from = originLocate.stageIndex;
		arrived.to = destinationLocate.stageIndex;
		arrived.ticket = destinationLocate.ticketPoint;
		GameSystem.Dispatch(arrived);
	}

	void InvokeStartEvent()
	{
		Started started = new Started();
		started.from = originLocate.stageIndex;
		started.to = destinationLocate.stageIndex;
		// The start message takes ticket from the origin, while the arrival message takes it from
		// the destination.
		started.ticket = originLocate.ticketPoint;
		GameSystem.Dispatch(started);
	}
	// implementation

	// Prefab 경로
	const string PREF_AIRPLANE			= "Airplane_Prefab";
}
