using System;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using WaterToss;

/// <summary>
/// The world map: regions and stage markers built from the data table, the vehicle that flies on
/// to the next stage after a clear, and the ticket-point gate that stops it until the next stage
/// is permitted.
/// </summary>
public class MapController : Module
{
	/// <summary>Spacing of the stage markers that the map scene does not hold itself.</summary>
	private const float StageSpacing = 1f;

	/// <summary>Each of the three permit slots of a gate opens this long after the previous one.</summary>
	public static readonly TimeSpan PermitWaitingTime = TimeSpan.FromHours(24);

	public class Region
	{
		public int id;
		public int stageCount;
		public int clearedStageCount;
		public int stars;
		public int maxStars;
	}

	/// <summary>Where the map path leaves a stage: offset from the marker and the curve's in/out controls.</summary>
	public class Path
	{
		public Vector3 offset;
		public Vector3 angle;
		public Vector3 height;
	}

	public class Stage
	{
		public int number;
		public GameData.City city;
		public Region region;
		public MapStageSetup stageSetup;
		public Transform stageObjectTransform;
		public Path nextPath = new Path();
	}

	[SceneInjection("MapRoot")]
	private Transform mapRoot = null;

	public List<Region> regions = new List<Region>();
	public MapVehicle vehicle;

	private List<Stage> stages = new List<Stage>();
	private int gateStage;	// the ticket-point stage the vehicle waits at, 0 when none

	public override void OnRegistered()
	{
		base.OnRegistered();

		BuildStages();
		BuildRegions();

		vehicle = MapVehicle.Instantiate(MapVehicle.VehicleType.Airplane, mapRoot);
		int reached = ReachedStage;
		if (IsGateClosed(reached - 1))
		{
			gateStage = reached - 1;
			vehicle.Locate(gateStage, true);
		}
		else
		{
			vehicle.Locate(reached, false);
		}

		UpdateAllRegions();
	}

	#region Queries
	public static string GetStageName(int stage)
	{
		GameData.City city = Model.gameData.FindCity(stage);
		return city == null ? string.Empty : city.name;
	}

	public Stage GetStage(int stage)
	{
		if (stage <= 0 || stage > stages.Count)
			return null;
		return stages[stage - 1];
	}

	public Transform GetStageTransform(int stage)
	{
		Stage s = GetStage(stage);
		return s == null ? null : s.stageObjectTransform;
	}

	/// <summary>Stars of the best clears of every stage but the pinball ones.</summary>
	public int GetTotalGainedStarCount()
	{
		int sum = 0;
		StageRecord record;
		foreach (Stage s in stages)
		{
			if (s.stageSetup.stageKind != MapStageSetup.StageKind.Pinball && Model.gameInfo.clearRecords.TryGetValue(s.number, out record))
				sum += record.Star;
		}
		return sum;
	}

	/// <summary>
	/// A pinball stage pays by the stars gained in its region: 6 of 12 stars give a multiplier of 0.5.
	/// </summary>
	public void GetPinballBonusMultiplier(int stage, out int maxStars, out int gainedStars, out float multiplier)
	{
		maxStars = 0;
		gainedStars = 0;
		multiplier = 0f;

		Stage s = GetStage(stage);
		if (s == null || s.region == null)
			return;

		maxStars = s.region.maxStars;
		gainedStars = s.region.stars;
		if (maxStars > 0)
			multiplier = (float)gainedStars / maxStars;
	}

	/// <summary>The furthest stage the player may play.</summary>
	private int ReachedStage
	{
		get { return Mathf.Clamp(Model.gameInfo.currentStage, 1, Mathf.Max(1, stages.Count)); }
	}

	/// <summary>True while a cleared ticket-point stage still bars the way to the stage after it.</summary>
	private bool IsGateClosed(int stage)
	{
		Stage s = GetStage(stage);
		return s != null && s.city.hasTicketPoint && stage < stages.Count && Model.gameInfo.permittedStage < stage;
	}

	/// <summary>True for a cleared ticket-point stage whose gate is still closed.</summary>
	public bool IsGateStage(int stage)
	{
		return stage < ReachedStage && IsGateClosed(stage);
	}

	/// <summary>True when the stage can be selected on the map.</summary>
	public bool IsStageOpened(int stage)
	{
		return stage >= 1 && stage <= ReachedStage && !IsGateClosed(stage - 1);
	}
	#endregion

	#region Updates
	public void UpdateAllRegions()
	{
		foreach (Region region in regions)
		{
			region.clearedStageCount = 0;
			region.stars = 0;
			region.maxStars = 0;
		}

		foreach (Stage s in stages)
		{
			if (s.region == null || s.stageSetup.stageKind == MapStageSetup.StageKind.Pinball)
				continue;

			s.region.maxStars += 3;
			StageRecord record;
			if (Model.gameInfo.clearRecords.TryGetValue(s.number, out record))
			{
				s.region.clearedStageCount++;
				s.region.stars += record.Star;
			}
		}

		for (int i = 1; i <= stages.Count; ++i)
			UpdateStageState(i, false, false);
	}

	/// <summary>
	/// Shows the marker as opened when the player may play it or a friend stands on it.
	/// </summary>
	public void UpdateStageState(int stage, bool animate, bool friendShown)
	{
		Stage s = GetStage(stage);
		if (s == null)
			return;
		s.stageSetup.UpdateStage(friendShown || IsStageOpened(stage));
	}
	#endregion

	#region Handlers
	[Handler("Map")]
	private void Handler_Map_UIELayerManager_Showed(UIELayerManager.Showed message)
	{
		if (message.Visible == false)
			return;

		UpdateAllRegions();
		MoveToReachedStage();
	}

	[Handler]
	private void Handler_MapVehicle_Started(MapVehicle.Started message)
	{
		UpdateStageState(message.from, true, false);
	}

	[Handler]
	private void Handler_MapVehicle_Arrived(MapVehicle.Arrived message)
	{
		UpdateStageState(message.to, true, false);

		// The vehicle waits at a ticket point until the server tells how far the gate is opened.
		if (message.ticket)
		{
			gateStage = message.to;
			QueryStagePermit();
		}
	}

	[Handler]
	private void Handler_ParseController_StagePermitted(ParseController.StagePermitted message)
	{
		if (message.stage != gateStage || UIELayerManager.GetVisible("Map") == false)
			return;

		if (message.isServerContactSucceeded == false)
		{
			GameSystem.Dispatch(new MapUIController.NotLoggedWhenTicketPopup());
			return;
		}

		GameSystem.Dispatch(new NeedTicketUIController.OpenNeedTicketUI
		{
			m_currentStage = message.stage,
			m_receivedTimeFromServer = message.nextPermitDateTime,
			m_elapsedTimeForTimer = message.nextPermitTermCloseDateTime,
			m_itemObtainDataList = message.permittedUserIds ?? new List<object>(),
			m_permittedStage = message.permitPurchasedStage,
		});
	}

	[Handler]
	private void Handler_NeedTicketUIController_Permitted(NeedTicketUIController.Permitted message)
	{
		if (gateStage == 0)
			return;

		Model.gameInfo.permittedStage = Mathf.Max(Model.gameInfo.permittedStage, gateStage);
		gateStage = 0;
		UpdateAllRegions();
		MoveToReachedStage();
	}

	[Handler]
	private void Handler_SelectStageUIController_MajorCityCheckpoint(SelectStageUIController.MajorCityCheckpoint message)
	{
		// At the checkpoint Nana changes into the costume of the major city.
		GameData.City city = Model.gameData.FindCity(message.m_Idx);
		NanaController nana = UnityEngine.Object.FindObjectOfType<NanaController>();
		GameData.Nana costume;
		if (city == null || nana == null || !city.hasCostume || !Model.gameData.dictPlant.TryGetValue(city.costumeId, out costume))
			return;
		nana.LoadNana(costume.resourceName);
	}

	[Handler]
	private void Handler_SelectStageUIController_MajorCityNanaSequence(SelectStageUIController.MajorCityNanaSequence message)
	{
		// Nana walks into the major city's window and waits there.
		NanaController nana = UnityEngine.Object.FindObjectOfType<NanaController>();
		if (nana != null)
			nana.WalkInAndWait(180f, false);
	}
	#endregion

	#region Sub Routines
	/// <summary>
	/// Flies the vehicle on from where it rests: to the ticket point of a cleared gate stage, or to
	/// the furthest stage reached.
	/// </summary>
	private void MoveToReachedStage()
	{
		if (vehicle == null || vehicle.isMove)
			return;

		int target = ReachedStage;
		bool toTicket = IsGateClosed(target - 1);
		if (toTicket)
			target -= 1;

		MapVehicle.StageLocate at = vehicle.destinationLocate;
		if (at.stageIndex == target && at.ticketPoint == toTicket)
		{
			if (toTicket)
				gateStage = target;
			return;
		}
		vehicle.StartMove(target, toTicket);
	}

	/// <summary>Opens the gate window of a cleared ticket-point stage again.</summary>
	public void RequestGate(int stage)
	{
		gateStage = stage;
		QueryStagePermit();
	}

	private void QueryStagePermit()
	{
		if (Model.userInfo.IsOnline == false)
		{
			GameSystem.Dispatch(new MapUIController.NotLoggedWhenTicketPopup());
			return;
		}
		Model.serverInfo.UpdateQueryPermitTime();
		GameSystem.Dispatch(new ParseController.QueryStagePermit { startingStage = gateStage });
	}

	/// <summary>
	/// One marker per city, MapRoot/StageNNN. Markers the map scene lacks are made in a row, with a
	/// TicketPoint child where the city has one.
	/// </summary>
	private void BuildStages()
	{
		stages.Clear();
		List<GameData.City> cities = Model.gameData.cityList;
		for (int i = 0; i < cities.Count; ++i)
		{
			GameData.City city = cities[i];
			int number = i + 1;
			string name = string.Format("Stage{0:D3}", number);

			Transform marker = mapRoot.Find(name);
			if (marker == null)
			{
				marker = new GameObject(name).transform;
				marker.parent = mapRoot;
				marker.localPosition = new Vector3(number * StageSpacing, 0f, 0f);
			}
			MapStageSetup setup = marker.GetComponent<MapStageSetup>();
			if (setup == null)
				setup = marker.gameObject.AddComponent<MapStageSetup>();
			setup.stageNumber = number;
			setup.stageKind = city.simulationType == WaterTank.SimulationType.Pinball ? MapStageSetup.StageKind.Pinball
				: city.isMajorCity ? MapStageSetup.StageKind.Major : MapStageSetup.StageKind.Normal;

			if (city.hasTicketPoint && marker.Find("TicketPoint") == null)
			{
				Transform ticketPoint = new GameObject("TicketPoint").transform;
				ticketPoint.parent = marker;
				ticketPoint.localPosition = new Vector3(StageSpacing * 0.5f, 0f, 0f);
			}
			Transform point = marker.Find("TicketPoint");
			if (point != null)
			{
				MapTicketPointSetup pointSetup = point.GetComponent<MapTicketPointSetup>();
				if (pointSetup == null)
					pointSetup = point.gameObject.AddComponent<MapTicketPointSetup>();
				pointSetup.stageNumber = number;
			}

			Stage stage = new Stage();
			stage.number = number;
			stage.city = city;
			stage.stageSetup = setup;
			stage.stageObjectTransform = marker;
			stage.nextPath.angle = setup.prevPosition;
			stage.nextPath.height = setup.nextPosition;
			stages.Add(stage);
		}
	}

	private void BuildRegions()
	{
		regions.Clear();
		foreach (GameData.Region data in Model.gameData.dictRegion.Values)
		{
			Region region = new Region();
			region.id = data.id;
			regions.Add(region);

			for (int i = data.stageFrom; i <= data.stageTo; ++i)
			{
				Stage s = GetStage(i);
				if (s == null)
					continue;
				s.region = region;
				region.stageCount++;
			}
		}
	}
	#endregion
}
