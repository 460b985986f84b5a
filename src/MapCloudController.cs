using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melvezo;

public class MapCloudController : Module
{
	// module members
	[SceneInjection("MapRoot", "tk2dCamera")]
	tk2dCamera m_tk2dCamera;
	[SceneInjection("MapRoot", "CloudLayer")]
	Transform m_configCloudLayer;
	CloudManager m_cloudManager = new CloudManager();
	// module members

	public override void OnRegistered()
	{
		CreateClouds();
	}

	public override void Update()
	{
		base.Update();
		UpdateCloud();
	}

	[Handler("Map")]
	public void Handler_Map_UIELayerManager_Showed(UIELayerManager.Showed showed)
	{
		m_configCloudLayer.gameObject.SetActive(showed.Visible);
	}

	void CreateClouds()
	{
		m_cloudManager.Initialize(m_configCloudLayer, m_tk2dCamera);
	}

	void UpdateCloud()
	{
		m_cloudManager.Update();
	}

	/// <summary>
	/// 구름들 관리 객체
	/// </summary>
	class CloudManager
	{
		// static
		const float BASE_WIDTH = 0.00078125f;	// 픽셀1과와 동일함
		const int CLOUND_LAYER_COUNT = 3;
		static readonly string[] _cloudPrefabs = {"Cloud01_Prefab", "Cloud02_Prefab", "RainCloud01_Prefab"};
		// 구름 요소 사이즈(월드좌표) 구성에 쓰임.
		static readonly Vector2[] _cloudPrefabSizes = {
			new Vector2(173f * BASE_WIDTH, 172f * BASE_WIDTH),
			new Vector2(387f * BASE_WIDTH, 236f * BASE_WIDTH),
			new Vector2(387f * BASE_WIDTH, 236f * BASE_WIDTH),
		};
		const float CLOUD_WIDTH_MARGIN = 0.4f;
		const float CLOUD_SIZE_MARGIN = 0.7f;
		// 구름 하나의 복사본 개산
		static readonly int[] _cloudMinCopies = {
			1, 1, 2
		};
		static readonly int[] _cloudMaxCopies = {
			4, 1, 5
		};
		/// <summary>
		/// 0.7 of the largest cloud width: 0.7 * 387 * BASE_WIDTH is about 0.21 units of padding
		/// past each side of the view.
		/// </summary>
		static readonly float START_BOUNDS_HALF_WIDTH = CLOUD_SIZE_MARGIN * 2f * Mathf.Max(_cloudPrefabSizes[0].x, _cloudPrefabSizes[1].x, _cloudPrefabSizes[2].x) * 0.5f;
		static readonly float START_BOUNDS_HALF_HEIGHT = CLOUD_SIZE_MARGIN * 2f * Mathf.Max(_cloudPrefabSizes[0].y, _cloudPrefabSizes[1].y, _cloudPrefabSizes[2].y) * 0.5f;
		static readonly Vector3 _defauleMoveVelocity = new Vector3(0.1f, 0, 0);
		const float WIDTH_FORSIT = 0.033333335f;// 1.8f / MAP_WIDTH(54),  0.1f / (3f * COEFFICENT * MAP_WIDTH);
		const float HEIGHT_FORSIT = 0.044444446f;// 2f / MAP_HEIGTH(45), 0.14f / (3f * COEFFICENT * MAP_HEIHGT);
		const float VELOCITY_OFFSET_RATE = 0.5f;
		// static
				
		Transform _parent;
		tk2dCamera _camera;
		Vector4 _prevBounds;
		float _prevZoom;
		IList<IList<Cloud>> _spawnCloudQueue = new List<IList<Cloud>>();
		IList<IList<Cloud>> _mapInCloudQueue = new List<IList<Cloud>>();
		CloudGroup _cloudGroup = new CloudGroup();	// 구름 하나당 복사본 구성을 위해 사용함
		/// <summary>
		/// One entry per layer; a larger value spawns fewer clouds of that layer for the same newly
		/// exposed area.
		/// </summary>
		readonly float[] _totalCloudArea = { 2.4414062f, .61035156f, 15.258789f };
		public CloudManager()
		{
			for (int i = 0; i < CLOUND_LAYER_COUNT; ++i) {
				_spawnCloudQueue.Add(new List<Cloud>());
				_mapInCloudQueue.Add(new List<Cloud>());
			}
		}

		public void Initialize(Transform b, tk2dCamera camera)
		{
			_parent = b;
			_camera = camera;
			
			Vector3[] corners = NGUITools.GetWorldCorners(_camera.camera);
			
			_prevBounds = new Vector4(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
			
			_prevZoom = _camera.zoomFactor;
		}

		public void Update()
		{
			Vector3[] corners = NGUITools.GetWorldCorners(_camera.camera);
			
			Vector4 newBounds = new Vector4(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
			
			//구름이 움직여야할 속도
			//카메라가 왼쪽으로 이동할 때는 구름은 음수(왼쪽)으로 이동
			//카메라가 오른쪽으로 이동할 때는 구름은 양수(오른쪽)으로 이동
			//카메라가 위로 이동할 때는 구름은 음수(아래)로 이동
			//카메라가 아래로 이동할 때는 구름은 양수(위)으로 이동
			Vector4 moveVelocity
				= (newBounds - _prevBounds)/Time.deltaTime;

			//생성할 구름 영역을 결정
			Bounds clouldBounds;
			clouldBounds = new Bounds();
			clouldBounds.min = new Vector3(newBounds.x, newBounds.y, -1f);
			clouldBounds.max = new Vector3(newBounds.z, newBounds.w, 1f);
			
			//구름이 생성되는 영역을 결정
			Bounds checkOutBounds;
			checkOutBounds = new Bounds();
			checkOutBounds.min = new Vector3(newBounds.x - START_BOUNDS_HALF_WIDTH, newBounds.y - START_BOUNDS_HALF_HEIGHT, -1f);
			checkOutBounds.max = new Vector3(newBounds.z + START_BOUNDS_HALF_WIDTH, newBounds.w + START_BOUNDS_HALF_HEIGHT, 1f);

			for (int i = 0; i < CLOUND_LAYER_COUNT; ++i) {
				//카메라 관점에서 본 등속 운동 구름의 속도
				float x = (-_defauleMoveVelocity.x + moveVelocity.x) * Time.deltaTime;
				float y = (-_defauleMoveVelocity.y + moveVelocity.y) * Time.deltaTime;
				float z = (-_defauleMoveVelocity.x + moveVelocity.z) * Time.deltaTime;
				float w = (-_defauleMoveVelocity.y + moveVelocity.w) * Time.deltaTime;

				//카메라 뷰 가로, 세로
				float prevViewWidth = _prevBounds.z - _prevBounds.x;
				float prevViewHeight = _prevBounds.w - _prevBounds.y;

				//구름이 들어갈 수 있는 총 넓이를 계산
				float totalMinLeft = Mathf.Min(0f, x);
				float totalMinBottom = Mathf.Min(0f, y);
				float totalMaxWidth = prevViewWidth + Mathf.Max(0f, z);
				float totalMaxHeight = prevViewHeight + Mathf.Max(0f, w);
				// Despite its name this is the previous view area; newArea is only the strip
				// uncovered this frame.
				float totalWidth = prevViewWidth * prevViewHeight;
				float totalArea = (totalMaxWidth - totalMinLeft)*(totalMaxHeight - totalMinBottom);
				float newArea = totalArea - totalWidth;
				//구름 종류에 따른 생성 가능한 총 구름을 계산
				float spawnCount = newArea / _totalCloudArea[i];
				//실제로 생성되어야 할 구름의 개수를 랜덤으로 추가

				//외부에 구름이 들어갈 확률을 좌우로 확장된 구름의 면적과 상하로 확장한 구름의 면적의 비율로 결정
				int spawn_count = Mathf.FloorToInt(spawnCount);
				spawnCount -= spawn_count;
				// The fraction spawns one more cloud with that probability: 2.3 expected gives 2,
				// plus 1 with 30% chance.
				spawn_count += Random.Range(0f, 1f) < spawnCount ? 1 : 0;
				//구름 생성하여 초기 위치 보정
				Vector3 szCheck = Vector3.zero;
				for (int j = 0; j < spawn_count; ++j) {
					float cx = 0f;
					float cy = 0f;

					float mx = Mathf.Abs(totalMaxWidth - prevViewWidth - totalMinLeft)
							 , my = Mathf.Abs(totalMaxHeight - prevViewHeight - totalMinBottom)
							 ;
					float sizeExceptViewX = mx*my*.5f + mx*prevViewHeight;
					float sizeExceptViewY = mx*my*.5f + my*prevViewWidth;
					// Chooses a side strip or a top/bottom strip in proportion to their areas,
					// with the shared corner split evenly.
					if (Random.Range(0f, 1f) <= sizeExceptViewX/(sizeExceptViewX + sizeExceptViewY)) {
						float rateOfX = Random.Range(0f, 1f);
						cx = rateOfX*(totalMaxWidth - prevViewWidth - totalMinLeft) + totalMinLeft;
						cx += cx > 0f ? prevViewWidth : 0f;
						cy = Random.Range(0f, prevViewHeight) + rateOfX*(totalMaxHeight - prevViewHeight - totalMinBottom);
						// Records which side the cloud entered from, so the group is pushed out by
						// its own size on that axis.
						szCheck.x = cx < 0f ? -1 : 1;
					} else {
						float rateOfY = Random.Range(0f, 1f);
						cx = Random.Range(0f, prevViewWidth) + rateOfY*(totalMaxWidth - prevViewWidth - totalMinLeft);
						cy = rateOfY*(totalMaxHeight - prevViewHeight - totalMinBottom) + totalMinBottom;
						cy += cy > 0f ? prevViewHeight : 0f;
						szCheck.y = cy < 0f ? -1 : 1;
					}

					int cloudGroupCount = Random.Range(_cloudMinCopies[i], _cloudMaxCopies[i] + 1);
					CloudGroup cloudGroup = CreateCloudGroup(i, cloudGroupCount);

					//생성하고자 하는 위치
					Vector3 startPos = Vector3.zero;

					// Depth depends on position so lower and more leftward clouds sit nearer; same
					// formula as inside groups.
					startPos = new Vector3(cx, cy, HEIGHT_FORSIT * cy + WIDTH_FORSIT*0.1f*cx - 1.2f);

					//이동되어야 할 위치
					startPos += corners[0] - _parent.transform.position;

					//분산된 좌표를 원위치(시작점)으로 이동
					startPos += Vector3.Scale(cloudGroup.totalBound.size, szCheck);

					for (int k = 0; k < cloudGroup.clouds.Count; ++k) {
						Cloud cloud = cloudGroup.clouds[k];
						cloud.actor.localPosition += startPos;
					}

					for (int k = 0; k < cloudGroup.clouds.Count; ++k) {
						Cloud cloud = cloudGroup.clouds[k];
						_mapInCloudQueue[i].Add(cloud);
					}
				}//for
				
				//Outside Clipping
				List<Cloud> checkOutedClouds = new List<Cloud>();

				for (int j = 0; j < _mapInCloudQueue[i].Count; ++j) {
					Cloud cloud = _mapInCloudQueue[i][j];
					
					//카메라 기준 구름의 상대 위치를 계산
					Vector3 camPosDiff = cloud.actor.localPosition - _camera.transform.localPosition;
					
					///카메라에 부드럽게 따라가는 구름 구현
					
					//구름이 보여지는 marginal effect 구현
					Vector3 dcmov = _defauleMoveVelocity;
					// While zooming, the correction grows with distance from the camera centre,
					// using the corner on that side, so edge clouds follow their edge and centre
					// ones hardly move.
					if (_camera.zoomFactor != _prevZoom) {
						if (camPosDiff.x < 0f) {
							dcmov.x -= moveVelocity.x*VELOCITY_OFFSET_RATE*Mathf.Abs(camPosDiff.x)/(clouldBounds.size.x*0.5f);
						}
						else {
							dcmov.x -= moveVelocity.z*VELOCITY_OFFSET_RATE*Mathf.Abs(camPosDiff.x)/(clouldBounds.size.x*0.5f);
						}
						if (camPosDiff.y < 0f) {
							dcmov.y -= moveVelocity.y*VELOCITY_OFFSET_RATE*Mathf.Abs(camPosDiff.y)/(clouldBounds.size.y*0.5f);
						}
						else {
							dcmov.y -= moveVelocity.w*VELOCITY_OFFSET_RATE*Mathf.Abs(camPosDiff.y)/(clouldBounds.size.y*0.5f);
						}
					}
					else {
						// Without zoom every cloud takes half the camera speed, giving a parallax
						// lag.
						dcmov.x -= moveVelocity.x * VELOCITY_OFFSET_RATE;
						dcmov.y -= moveVelocity.y * VELOCITY_OFFSET_RATE;
					}
					
					//구름이 움직여야할 속도를 동적으로 수정
					cloud.actor.localPosition += dcmov * Time.deltaTime;
					
					//구름이 삐져나오는지 확인하기 위해 Bounds를 보정
					Bounds checkBounds = cloud.actor.renderer.bounds;
					checkBounds.min = new Vector3(checkBounds.min.x, checkBounds.min.y, -1f);
					checkBounds.max = new Vector3(checkBounds.max.x, checkBounds.max.y, 1f);
					// Doubling the extents keeps clouds until well outside, so they are not
					// recycled while still partly visible.
					checkBounds.extents = checkBounds.extents*2f;
					
					if (!checkOutBounds.Intersects(checkBounds)) {
						checkOutedClouds.Add(cloud);
					}
				}//for
				
				//checkOutCloud check
				for (int j = 0; j < checkOutedClouds.Count; ++j) {
					Cloud cloud = checkOutedClouds[j];
					
					// Removal happens after the scan so the list is not changed while being
					// indexed.
					_mapInCloudQueue[i].Remove(cloud);
					
					cloud.actor.gameObject.SetActive(false);
					
					_spawnCloudQueue[i].Add(cloud);
				}//for
			}//for
			
			//변수 조작
			_prevBounds = newBounds;
			
			_prevZoom = _camera.zoomFactor;
		}
		
		/// <summary>
		/// 복사본으로 구성된 구름 덩어리만들기
		/// </summary>
		/// <returns></returns>
		CloudGroup CreateCloudGroup(int index, int count)
		{
			// Returns the shared instance; callers must copy its clouds out before the next call
			// clears them.
			CloudGroup cloudGroup = _cloudGroup;
			cloudGroup.totalBound = new Bounds();
			cloudGroup.clouds.Clear();
			
			//원형으로 모으기 위해 계산
			float rotation = 0f;
			for (int j = 0; j < count; ++j) {
				Cloud cloud = CreateCloud(index, _parent);
				
				// Spreads the copies round the centre at 240 to 360 degrees divided by count - 1;
				// count 1 has only the centre copy, so no division by zero.
				float r_rotation = (j == 0) ? 0f : Random.Range(360f/(count - 1)*0.666f, 360f/(count - 1)*1f)*Mathf.Deg2Rad;
				rotation += r_rotation;
				//첫번째 것은 중심이라 원 밖에 배치하지 않는다.
				float r_distance = (j == 0) ? 0f : cloud.actor.renderer.bounds.size.magnitude*Random.Range(CLOUD_WIDTH_MARGIN, CLOUD_SIZE_MARGIN);
				
				//원 여백을 제외하고 떼어놓음
				float pos_x = Mathf.Cos(rotation)*r_distance;
				// Squashed by the cloud's aspect ratio, giving an ellipse that matches the sprite
				// shape.
				float pos_y = Mathf.Sin(rotation)*r_distance*cloud.actor.renderer.bounds.size.y/cloud.actor.renderer.bounds.size.x;
				
				//HEIGHT_FORSIT, WIDTH_FORSIT, 0.1f는 z축에 대해 음수로 clamping되는 것을 막기 위한 것
				cloud.actor.localPosition = new Vector3(pos_x, pos_y, (HEIGHT_FORSIT*pos_y
					+ WIDTH_FORSIT*0.1f*pos_x - 1.2f)*0.1f);
				Bounds totalBound = cloud.actor.renderer.bounds;
				totalBound.center = cloud.actor.localPosition;
				cloudGroup.totalBound.Encapsulate(totalBound);
				cloudGroup.clouds.Add(cloud);
			}
			return cloudGroup;
		}
		
		Cloud CreateCloud(int index, Transform parent)
		{
			if (index >= CLOUND_LAYER_COUNT) {
				return null;
			}
			// Reuses the most recent recycled cloud of that layer before making a new prefab copy.
			if (_spawnCloudQueue[index].Count > 0) {
				Cloud cloud = _spawnCloudQueue[index][_spawnCloudQueue[index].Count - 1];
				
				_spawnCloudQueue[index].RemoveAt(_spawnCloudQueue[index].Count - 1);
				
				cloud.actor.gameObject.SetActive(true);
				
				cloud.actor.parent = parent;
				
				return cloud;
			}
			else {
				//프리팹을 복사하고 프리팹이 소유한 개별 컴포넌트들을 받음
				GameObject obj = Repository.Instantiate(_cloudPrefabs[index]) as GameObject;
				
				Cloud cloud = new Cloud();
				cloud.actor = obj.transform;
				cloud.sprite = obj.GetComponent<tk2dSprite>();
				cloud.actor.parent = parent;

				return cloud;
			}
		}
	}//class CloudManager

	/// <summary>
	/// 구름 객체
	/// </summary>
	private class Cloud
	{
		public Transform actor;
		public tk2dSprite sprite;
	}//class Cloud

	/// <summary>
	/// 구름 덩어리
	/// </summary>
	private class CloudGroup
	{
		public Bounds totalBound;
		public IList<Cloud> clouds = new List<Cloud>();
	}//class CloudGroup
}//public class MapCloudController
