using UnityEngine;
using System.Collections.Generic;
using Melvezo;

public static class MapPath
{
	const float END_OF_ANIMATION_EDGE = 0.3f;
	const float YOffset = 1f;	//高低差位置保持
	const int BezierCurveStep = 10;
	const int BezierCurveLengthStep = 10;
	const float max_length_between_curve_control_point = 1f;

	public class Path
	{
		public  Transform 	cachedTransform = null;
		public	RageSpline 	rageSpline      = null;
		public Path()
		{
		}
	}

	/// <summary>
	/// Smooths the spline first so the returned Path wraps a curve already split into short
	/// segments with its mesh rebuilt.
	/// </summary>
	public static Path MakePath( RageSpline spline, Transform path, bool bIsAnimation , float yoffset)
	{	
		UpdateSpline (spline, yoffset);
		return NewPath (spline, path , bIsAnimation);
	}

	public static GameObject SpawnPathObject(Material materialLOD, Transform pathPoint,string objName)
	{
		GameObject Parent_line = Helper.SpawnPooledPrefabObject ("UI", "Path_Prefab", "MapController.DeployPathSegment()");

		Parent_line.name = objName;
		Transform parentLine_tr = Parent_line.transform;
		parentLine_tr.parent = pathPoint;
		parentLine_tr.localPosition=new Vector3(0,0,0.1f);
		parentLine_tr.renderer.material = materialLOD;
		return Parent_line;
	}

	public static void CreateCurvePoint( RageCurve arc, List<MapController.Stage> stageList, int startIndex , bool tiketptenabled , int endIndex , bool endTicketenabled )
	{
		// One slot per stage from startIndex to endIndex inclusive, plus one after them when an
		// end ticket point is added; a start ticket point reuses slot 0 rather than adding one.
		arc.points = new RageSplinePoint[endIndex - startIndex + 1 + (endTicketenabled ? 1:0)];
		MapController.Stage stageA = null;
		for( int idx = startIndex; idx <= endIndex; idx++ )
		{
			// Indices past the list reuse the last stage, so endIndex may run beyond stageList.
			if( idx >= stageList.Count )
			{
				stageA = stageList[stageList.Count - 1]; 
			}
			else
			{
				stageA = stageList[ idx ];
			}

			if (idx == startIndex && tiketptenabled)
			{
				var curve_start_helper = stageA.stageObjectTransform.gameObject.FindChildByName("TicketPoint");
				if (curve_start_helper != null)
				{
					var curve_s = curve_start_helper.GetComponent<MapTicketPointSetup>();
					arc.points [0] =
						new RageSplinePoint(stageA.stageObjectTransform.localPosition + curve_start_helper.transform.localPosition + curve_s.position, 
						                    curve_s.angle,
						                    curve_s.height,
						                    max_length_between_curve_control_point,
						                    false);
				}

				// Skips ahead so the start ticket point keeps slot 0 and the next stage fills slot
				// 1; this read does not clamp, so startIndex + 1 must be inside stageList.
				idx++;
				stageA = stageList[ idx ];
			}

			arc.points[ idx - startIndex ] =
				new RageSplinePoint( stageA.stageObjectTransform.localPosition + stageA.nextPath.offset,
									 stageA.nextPath.angle,
									 stageA.nextPath.height,
				                    max_length_between_curve_control_point,
									false );



			// If no TicketPoint child exists here, the extra last slot stays empty.
			if (idx == endIndex && endTicketenabled)
			{
				var curve_start_helper = stageA.stageObjectTransform.gameObject.FindChildByName("TicketPoint");
				if (curve_start_helper != null)
				{
					var curve_s = curve_start_helper.GetComponent<MapTicketPointSetup>();
					arc.points [endIndex - startIndex + 1] =
						new RageSplinePoint(stageA.stageObjectTransform.localPosition + curve_start_helper.transform.localPosition + curve_s.position, 
						                    curve_s.angle,
						                    curve_s.height,
						                    max_length_between_curve_control_point,
						                    false);
				}
			}
		}
	}

	public static void CreateCurvePointStretchSide( RageCurve arc, MapController.Stage from, MapController.Stage to )
	{

		arc.points = new RageSplinePoint[ 2 ];
		arc.points[0] =
			new RageSplinePoint( from.stageObjectTransform.localPosition + from.nextPath.offset,
								 from.nextPath.angle,
								 from.nextPath.height,
								 max_length_between_curve_control_point,
								 false );
		arc.points [1] =
			new RageSplinePoint( to.stageObjectTransform.localPosition + to.nextPath.offset,
								 to.nextPath.angle,
								 to.nextPath.height,
								 max_length_between_curve_control_point,
								 false );

	}

	public static bool IsAnimating( int stageIndex, bool parent, bool side, bool sidePath )
	{
		bool bMarkOnCurrentLocation = false;
		if ( parent )
		{
			// stageIndex + 1 is the key of the stage this path leads to; any stage more than one
			// behind StageNumber also counts as done.
			bMarkOnCurrentLocation = WaterToss.Model.gameInfo.clearRecords.ContainsKey( stageIndex + 1 ) || ( stageIndex + 2 ) < WaterToss.Model.gameInfo.currentStage;
		}
		else
		{
			if ( side && sidePath )
			{
				var side_stage = WaterToss.Model.gameData.sideCityList[stageIndex];
				bMarkOnCurrentLocation = WaterToss.Model.gameInfo.clearRecords.ContainsKey( side_stage.stage );
			}
			else
			{
				// Same as stageIndex + 2 <= StageNumber: the destination stage is behind the
				// current one.
				bMarkOnCurrentLocation = stageIndex + 1 <= WaterToss.Model.gameInfo.currentStage - 1;
			}
		}
		return bMarkOnCurrentLocation;
	}
	public static float GetAlpha( int fromIndex, bool fromSide, int toIndex, bool toSide)
	{
		float alpha = 1f;
		// Paths joining a main stage to a side stage are always fully opaque.
		if ( fromSide != toSide )
		{
			return 1f;
		}
		int start_index = 0;
		int shift_probability_index = 0;
		if ( fromSide )
		{
			var startSide = WaterToss.Model.gameData.sideCityList[fromIndex];
			var endSide = WaterToss.Model.gameData.sideCityList[toIndex];
			int[] exist_stage_list_sstages = WaterToss.Model.gameData.GetStartAndEndIndices( startSide.stage );
			if( exist_stage_list_sstages == null )
			{
				return END_OF_ANIMATION_EDGE;
			}
			int startIndex = exist_stage_list_sstages [0];
			// Keeps the last cleared side stage number that falls within this group's start..end
			// range, or the group start if none does.
			foreach (int index in WaterToss.Model.gameInfo.clearRecords.Keys)
			{
				if (index >= exist_stage_list_sstages [0] && index <= exist_stage_list_sstages [1])
				{
					startIndex = index;
				}
			}
			start_index = endSide.stage;
			shift_probability_index = startIndex;
		}
		else
		{
			start_index = fromIndex + 1;
			shift_probability_index = WaterToss.Model.gameInfo.currentStage - 1;
		}

		// Reached or cleared paths are opaque; later ones fade with distance ahead. Example: 4
		// steps ahead gives 4/10 = 0.4, so alpha 0.6; 1 step clamps to 0.3 giving 0.7; 10 or more
		// clamps to 0.7 giving 0.3.
		if ( start_index <= shift_probability_index )
		{
			alpha = 1f;
		}
		else
		{
			float alpha_min = END_OF_ANIMATION_EDGE;
			float alpha_max = 0.7f;
			alpha = 1f - Mathf.Clamp( ( start_index - shift_probability_index ) / (float)BezierCurveLengthStep, alpha_min, alpha_max );
		}
		return alpha;
	}

	public static string GetName( bool animating, int fromIndex, bool fromSide, bool fromSidePath, int toIndex, bool toSide, bool toSidePath )
	{
		// Indices are shown 1-based and zero-padded to three digits, e.g. from 4 to 5 animating
		// with no flags gives "PathAni_005_006".
		string name = string.Format( "Path{0}_{1:D03}{2}{3}_{4:D03}{5}{6}", animating ? "Ani" : string.Empty
																			, fromIndex + 1
																			, fromSidePath ?  "tp" : string.Empty
																			, fromSide ? "side" : string.Empty
																			, toIndex + 1
																			, toSidePath ? "tp" : string.Empty
																			, toSide ? "side" : string.Empty );
		return name;
	}
	private static void UpdateSpline( RageSpline spline, float add_offset )
	{
		// GetPointCount is read on every pass because points are inserted inside the loop.
		for ( int pointIndex = 0; pointIndex < spline.GetPointCount() - 1; ++pointIndex )
		{
			float SplineLengthPer01_From = (float)pointIndex / (float)(spline.GetPointCount() - 1);
			float SplineLengthPer01_To = (float)(pointIndex + 1) / (float)(spline.GetPointCount() - 1);
			Vector3 prevPosition = spline.GetPosition(pointIndex);
			// Points closer than 0.5 units (0.25 squared) are left unsplit.
			if ((spline.GetPosition(pointIndex + 1) - prevPosition).sqrMagnitude < 0.25f/*0.5f f^2*/)
			{
				continue;
			}

			float length = 0.0f;
			// Estimates the segment's arc length by summing 10 straight chords along it.
			for (int i = 0; i < BezierCurveLengthStep; ++i)
			{
				Vector3 currentPosition = spline.GetPosition(((float)(i + 1) / (float)BezierCurveLengthStep) * (SplineLengthPer01_To - SplineLengthPer01_From) + SplineLengthPer01_From);
				length += (currentPosition - prevPosition).magnitude;
				prevPosition = currentPosition;
			}

			// Example: length 3.2 gives 4 pieces, so 3 points are inserted, keeping pieces no
			// longer than about 1 unit.
			int addPointCount = Mathf.CeilToInt(length / ((float)max_length_between_curve_control_point));
			for (int i = 0; i < addPointCount - 1; ++i)
			{
				// Each insert takes 1/(remaining pieces) of the span still left, so the pieces
				// come out even; the index moves onto the new point and the span is recomputed
				// because the point count grew.
				spline.AddPoint((1.0f / (addPointCount - i)) * (SplineLengthPer01_To - SplineLengthPer01_From) + SplineLengthPer01_From);
				pointIndex += 1;
				SplineLengthPer01_From = (float)pointIndex / (float)(spline.GetPointCount() - 1);
				SplineLengthPer01_To = (float)(pointIndex + 1) / (float)(spline.GetPointCount() - 1);
			}
		}

		spline.LenCorrect.offset = add_offset;
		spline.meshSegCount = (uint)BezierCurveStep;
		spline.RefreshMesh();
	}

	private static Path NewPath( RageSpline spline, Transform parentPath, bool animation )
	{
		Path path = new Path();
		path.cachedTransform = parentPath;
		path.rageSpline = spline;
		if( !animation )
		{
			path.cachedTransform.gameObject.isStatic = true;
		}
		else
		{
			path.cachedTransform.gameObject.isStatic = false;
		}

		return path;
	}
}
