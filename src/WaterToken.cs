using Melvezo;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WaterToken : MonoBehaviour
{
   #region Nested Types

   public enum FluidAffected
   {
      None,
      Ball,
      Box,
      Block,
      Torrus,
      TriBlock,
      Point
   }

   public enum ColorType
   {
      None,
      Glass,
      Red,
      Blue,
      Green,
      Orange,
      White,
      Disturb,
      Yellow
   }

   public enum EffectType
   {
      None,
      Point,
      Collection
   }

   public class GoalCounterIncreased : MessageBase
   {
   }

   public class GoalAchieved : MessageBase
   {
   }

   public class Appeared : MessageBase
   {
   }

   public class Disappeared : MessageBase
   {
      public Disappeared ()
      {
      }

      public bool IsRoot;
      public bool interruptChecking;
      public bool forcedDisappear;
      public bool overflow;
      public bool IsBreakAll;
      public bool isPointGain;
      public bool isWaterFxEnabled;
      public bool isDisappear;
      public bool isCrashed;
      public bool isRefunded;
   }

   public class Pinball_Multiplied : MessageBase
   {
      public int amount;
   }

   private class ColliderInfo
   {
      public WaterToken Token;
      public Collider collider;
      public int count;

      public ColliderInfo (WaterToken token, Collider col)
      {
         Token = token;
         collider = col;
         count = 1;
      }
   }

   private class TokenInfo
   {
      public WaterToken token;
      public int selfAssistCount;
      public int otherAssistCount;
   }

   #endregion

   private const string sBlobCollisionName = "BlobCollision_Surface";

   public ColorType color = ColorType.None;
   public FluidAffected affected = FluidAffected.None;

   public bool containsN = false;
   public bool isGoalOriented = false;
   public int goalAmount;
   public int goalPassThroughAmount = 0;
   public bool goalPassThrough;
   public bool goalInAreas = false;
   public bool goalNotInAreas = false;
   public bool goalTopOriented = false;
   public bool isGoalAchieved = false;
   public bool goalExtra;
   public int goalExtraValue;
   public bool goalOptional;
   public int goalOptionalValue;
   public bool hasAreas;
   public int id;
   public int relatedTokenCount;
   public int groupId;
   public int orderIndex;
   public bool isStatic;
   public bool isHidden;
   public bool isSelectable = false;
   public Vector3 gifPosition;
   public Vector3 pumpOffset;
   public float pump;
   public EffectType effectType = EffectType.None;
   public int point = 10;
   public int collectionID;

   public int effectID;
   public float lifeTime = 0;
   public float remainingLifeTime;
   public int initialStage;
   public int stage;
   public List<Vector3> forceApplyPoint = new List<Vector3>();
   public List<WaterToken> targetToken = new List<WaterToken>();
   public WaterToken hintSource;
   public int hintSourceID;
   public float colliderFactor = 1.0f;
   public float assistFactor = 0.1f;
   // Set while WaterTossController has frozen the body for a pause, with the velocities to restore.
   public bool pausedPhysics;
   public Vector3 pausedVel;
   public Vector3 pausedAngVel;

   private List<WaterTokenArea> areaGoals = new List<WaterTokenArea> ();
   private List<WaterTokenArea> areaSequencedGoals = new List<WaterTokenArea> ();
   private List<ColliderInfo> colliderInfos = new List<ColliderInfo> ();
   private List<TokenInfo> tokenInfos = new List<TokenInfo> ();
   private List<Collider> collidersCache = new List<Collider> ();

   private static int ItemID;
   private int searchLayer;
   private Transform myTransform;
   private WaterTokenCounter counter;
   private Transform halo;
   private int oldTouchCount;
   private int newTouchCount;
   private bool isAnimating;
   private bool selected;
   private float selectedTime;
   private bool disappeared;
   private Vector3 anchor;
   private Vector3 target;

   public bool isSelected
   {
      get
      {
         return selected;
      }
      private set
      {
         selected = value;
      }
   }

   public float selectTime
   {
      get
      {
         return selectedTime;
      }
      private set
      {
         selectedTime = value;
      }
   }

   public bool isBB
   {
      get { return affected == FluidAffected.Ball; }
   }

   public bool isPole
   {
      get { return containsN; }
   }

   public bool isWaterMaterial
   {
      get
      {
         return affected == FluidAffected.None;
      }
   }

   public bool isFluidAffected
   {
      get
      {
         return affected != FluidAffected.None;
      }
   }

   public bool isDisappeared
   {
      get { return disappeared; }
      set { disappeared = value; }
   }

   public Vector3 anchorPosition
   {
      get { return anchor; }
      set { anchor = value; }
   }

   public Vector3 targetPosition
   {
      get { return target; }
      set { target = value; }
   }

   public bool inAnimation
   {
      get
      {
         return isAnimating;
      }
   }

   private void Awake ()
   {
      // Ids increase across every piece in the session and are used to decide which side of a
      // collision plays the sound.
      WaterToken.ItemID++;
      id = WaterToken.ItemID;
      searchLayer = 1 << LayerMask.NameToLayer ("Default") | 1 << LayerMask.NameToLayer ("WaterToy") | 1 << LayerMask.NameToLayer ("Token0");
      myTransform = transform;

      if (hasAreas) {
         PrepareArea ();
      }

      PreparePump ();
      PrepareCounter ();
      PrepareForceAffected ();
      PrepareColliders ();
   }

   private void OnEnable ()
   {
      selectTime = Time.timeSinceLevelLoad;
      remainingLifeTime = lifeTime;
      effectID = 0;
      stage = initialStage;
      isDisappeared = false;
      isAnimating = false;

      if (effectType != EffectType.None && rigidbody != null) {
         rigidbody.isKinematic = false;
      }

      if (effectType != EffectType.None) {
         GameSystem.Dispatch (new Appeared (), null, this);
      }
   }

   private void Update ()
   {
      relatedTokenCount = tokenInfos.Count;
      UpdateGoalCounter ();
      UpdateGoalAction ();
   }

   private void OnTriggerEnter (Collider other)
   {
      WaterToken t = FindToken (other);

      if (t != null) {
         AddRelatedToken (t, other, null);
      }
   }

   private void OnTriggerExit (Collider other)
   {
      WaterToken t = FindToken (other);

      if (t != null) {
         RemoveRelatedToken (t, other, null);
      }
   }

   private void OnCollisionEnter (Collision c)
   {
      if (isWaterMaterial) return;

      GameObject g = c.gameObject;

      if (g.name == sBlobCollisionName) {
         return;
      }

      float vol = CalculateCollisionSoundVolume (c);

      // Very soft contacts are dropped. The volume is the squared speed ratio, so 0.05 is reached
      // at about 22% of the configured full-volume speed.
      if (vol < 0.05f) {
         return;
      }

      WaterToken t = g.GetComponent<WaterToken> ();
      
      if (g.name == "Pin_Silver_Prefab") {
         MasterAudio.PlaySound("Pinball_pin", vol);
      }

      if (t != null && t.isFluidAffected) { // Ball-Ball
         // Both pieces get this callback, so only the one with the lower id plays the sound. This
         // keeps a single hit from sounding twice.
         if (id < t.id) {
            if (affected == FluidAffected.Ball) {
               MasterAudio.PlaySound("BB_Hit", vol);
            } else {
               MasterAudio.PlaySound("Ring_Hit", vol);
            }
         }
      } else { // Ball-Wall
         if (affected == FluidAffected.Ball) {
            MasterAudio.PlaySound("BB_Hit", vol);
         } else {
            MasterAudio.PlaySound("Ring_HitWall", vol);
         }
      }
   }

   public bool IsStableInArea (WaterToken token)
   {
      if (!hasAreas) {
         return false;
      }

      for (int i = 0; i < areaGoals.Count; i++) {
         if (!areaGoals [i].StableContain (token)) {
            return false;
         }
      }

      return true;
   }

   public bool IsInArea (WaterToken token)
   {
      if (!hasAreas) {
         return false;
      }

      for (int i = 0; i < areaGoals.Count; i++) {

         if (!areaGoals [i].Contain (token)) {
            return false;
         }
      }

      return true;
   }

   public bool IsInSequencedArea (int id, WaterToken fluid)
   {
      if (!hasAreas) {
         return false;
      }

      // The id is 1-based and matches the area ids that PrepareArea sorts and checks. Example: id
      // 3 reads areaSequencedGoals[2].
      if (areaSequencedGoals.Count <= id-1) {
         return false;
      }

      return areaSequencedGoals [id-1].Contain (fluid);
   }

   public void OnSequencedAreaExit (int id, WaterToken fluid)
   {
      // Only leaving the last area of the sequence counts as a pass. With goalPassThrough set,
      // only Ball pieces count.
      if (id != areaSequencedGoals.Count) {
         return;
      }

      if (!goalPassThrough) {
         return;
      }
      if (fluid.affected != FluidAffected.Ball) {
         return;
      }

      goalPassThroughAmount++;
      // Capped so the counter never shows a value below zero.
      goalPassThroughAmount = System.Math.Min (goalPassThroughAmount, goalAmount);

      SetCounter (goalAmount - goalPassThroughAmount);
   }

   public bool CheckGoalAchieved (bool silent = false)
   {
      if (!isGoalOriented) {
         return true;
      }

      // Reset first so that any failed check leaves the flag false. The checks run in this order
      // and stop at the first failure.
      isGoalAchieved = false;

      if (!CheckGoal_TopOriented ()) {
         return false;
      }
      if (!CheckGoal_InArea ()) {
         return false;
      }
      if (!CheckGoal_NotInArea ()) {
         return false;
      }
      if (!CheckGoal_PassThrogh ()) {
         return false;
      }
      if (!CheckGoal_ContainsN ()) {
         return false;
      }

      isGoalAchieved = true;

      if (!silent) {
         GoalAchieved m = new GoalAchieved ();

         GameSystem.Dispatch (m, null, this);
      }

      return true;
   }

   public WaterToken GetContainedToken ()
   {
      if (!hasAreas) {
         return null;
      }

      if (areaGoals.Count == 0) {
         return null;
      }

      WaterTokenArea first = areaGoals [0];

      // Candidates come from the first area. They are then kept only if every other area holds
      // them stably. The first area's own hold is not checked for stability.
      for (int i = 0; i < first.tokens.Count; i++) {
         WaterToken t = first.tokens [i].token;
         bool inAll = true;

         for (int j = 1; j < areaGoals.Count; j++) {
            WaterTokenArea current = areaGoals [j];

            if (!current.StableContain (t)) {
               inAll = false;
               break;
            }
         }

         if (inAll) {
            return t;
         }
      }

      return null;
   }

   public void DrawForcePoint ()
   {
      Vector3 r = myTransform.localPosition;

      switch (affected) {
      case FluidAffected.Box:
         Debug.DrawLine (myTransform.TransformPoint (forceApplyPoint [0]), myTransform.TransformPoint (forceApplyPoint [1]));
         // These indices assume the point layout added by PrepareForceAffected for each shape.
         Debug.DrawLine (myTransform.TransformPoint (forceApplyPoint [2]), myTransform.TransformPoint (forceApplyPoint [3]));
         Debug.DrawLine (myTransform.TransformPoint (forceApplyPoint [4]), myTransform.TransformPoint (forceApplyPoint [5]));
         break;
      case FluidAffected.Block:
         Debug.DrawLine (myTransform.TransformPoint (forceApplyPoint [0]), myTransform.TransformPoint (forceApplyPoint [1]));
         Debug.DrawLine (myTransform.TransformPoint (forceApplyPoint [2]), myTransform.TransformPoint (forceApplyPoint [3]));
         break;      
      case FluidAffected.Torrus:
         Debug.DrawLine (myTransform.TransformPoint (forceApplyPoint [0]), myTransform.TransformPoint (forceApplyPoint [1]));
         Debug.DrawLine (myTransform.TransformPoint (forceApplyPoint [2]), myTransform.TransformPoint (forceApplyPoint [3]));
         break;      
      case FluidAffected.TriBlock:
         Debug.DrawLine (r, myTransform.TransformPoint (forceApplyPoint [0]));
         Debug.DrawLine (r, myTransform.TransformPoint (forceApplyPoint [1]));
         Debug.DrawLine (r, myTransform.TransformPoint (forceApplyPoint [2]));
         break;
      }
   }

   public void PrepareRearrangement ()
   {
      if (!isSelectable) {
         return;
      }

      GameObject go = (GameObject)GameObject.Instantiate (gameObject);

      halo = go.transform;
      halo.name = "Halo";
      halo.parent = myTransform;
      // The halo is a scaled-up copy of this piece with its colliders, token and area components
      // removed, so it renders only.
      halo.localScale = new Vector3 (1.3f, 1.3f, 0);
      halo.RemoveComponent<Collider> (true);
      halo.RemoveComponent<WaterToken> (true);
      halo.RemoveComponent<WaterTokenArea> (true);

      MakeSelectable ();
   }

   public void CompleteRearrangement ()
   {
      if (halo != null) {
         GameObject.Destroy (halo.gameObject);
         halo = null;
      }
   }

   public void MakeSelectable ()
   {
      if (halo != null) {
         ReplaceMaterial (halo, Repository.Find ("Selectable_Material") as Material);
         isSelected = false;
      }
   }

   public void MakeSelected ()
   {
      if (halo != null) {
         ReplaceMaterial (halo, Repository.Find ("Selected_Material") as Material);
         isSelected = true;
      }
   }

   public bool MoveTo (Vector3 position)
   {
      // The piece's own colliders are switched off during the probe so the overlap tests do not
      // hit the piece itself. They are always switched back on before returning.
      SetCollidersEnable (false);

      Vector3 back = myTransform.localPosition;

      myTransform.localPosition = position;

      bool result = CheckCollision (myTransform);

      // On overlap the old position is restored, so a failed move leaves the piece where it was.
      // The return value is true only when the move was kept.
      if (result) {
         myTransform.localPosition = back;
      }

      SetCollidersEnable (true);

      return !result;
   }

   public void OnAreaTriggerEnter (WaterTokenArea area, WaterToken token, Collider col)
   {
      if (token.effectType == EffectType.None){
         AddRelatedToken (token, col, area);
      }

      WaterToss.Model.waterTank.OnAreaTriggerEnter (area, token, col);
   }

   public void OnAreaTriggerExit (WaterTokenArea area, WaterToken token, Collider col)
   {
      if (token.effectType == EffectType.None) {
         RemoveRelatedToken (token, col, area);
      }

      WaterToss.Model.waterTank.OnAreaTriggerExit (area, token, col);
   }

   public void TriggerGoalAction ()
   {
      newTouchCount++;
   }

   public void ShowHint ()
   {
      if (hintSource == null) {
         return;
      }

      // Copies the source's touch counters and counter value, then queues one more action. The
      // hint copy ends up one step ahead of its source.
      oldTouchCount = hintSource.oldTouchCount;
      newTouchCount = hintSource.newTouchCount;

      if (counter != null && hintSource.counter != null) {
         counter.counter = hintSource.counter.counter;
      }

      TriggerGoalAction ();
   }

   public void PrepareHintSource (Dictionary<int, WaterToken> table)
   {
      hintSourceID = GetInstanceID ();

      // Dictionary.Add throws if the id is already present, so each hierarchy can be registered
      // only once per table.
      table.Add (hintSourceID, this);

      Transform t = transform;
      int c = t.childCount;
      for (int i = 0; i < c; i++) {
         Transform child = t.GetChild (i);
         WaterToken w = child.GetComponent<WaterToken> ();

         if (w != null) {
            w.PrepareHintSource (table);
         }
      }
   }

   public void ProcessHintSource (Dictionary<int, WaterToken> table)
   {
      // Throws if PrepareHintSource did not register this id in the table.
      hintSource = table [hintSourceID];

      Transform t = transform;
      int c = t.childCount;
      for (int i = 0; i < c; i++) {
         Transform child = t.GetChild (i);
         WaterToken w = child.GetComponent<WaterToken> ();

         if (w != null) {
            w.ProcessHintSource (table);
         }
      }
   }

   public void ResetHintSource ()
   {
      hintSource = null;
      hintSourceID = 0;

      Transform t = transform;
      int c = t.childCount;
      for (int i = 0; i < c; i++) {
         Transform child = t.GetChild (i);
         WaterToken w = child.GetComponent<WaterToken> ();

         if (w != null) {
            w.ResetHintSource ();
         }
      }
   }

   public bool IsHintToken ()
   {
      if (affected != FluidAffected.None) {
         return false;
      }
      if (color != ColorType.Blue && color != ColorType.Green) {
         return false;
      }

      return true;
   }

   public bool IsHintTargetToken ()
   {
      if (affected != FluidAffected.None) {
         return false;
      }
      if (color != ColorType.Blue && color != ColorType.Green) {
         return false;
      }
      if (containsN) {
         return false;
      }

      return true;
   }

   private void PrepareArea ()
   {
      Transform t = transform;

      for (int i = 0; i < t.childCount; i++) {
         Transform child = t.GetChild (i);
         WaterTokenArea area = child.GetComponent<WaterTokenArea> ();

         if (area != null) {
            if (area.isSequenced) {
               areaSequencedGoals.Add (area);
            } else {
               areaGoals.Add (area);
            }
         }
      }

      areaSequencedGoals.Sort ((lhs, rhs) => {
         return lhs.zOrder - rhs.zOrder;
      });

      // Sequenced area ids must be exactly 1..n with no gaps or duplicates, because they are
      // indexed by id-1.
      for (int i = 0; i < areaSequencedGoals.Count; i++) {
         if (areaSequencedGoals [i].zOrder != i + 1) {
            Debug.LogError ("WaterToken.PrepareArea(): SequencedArea Incompleted");
         }
      }
   }

   private WaterToken FindToken (Collider col)
   {
      WaterToken t = col.GetComponent<WaterToken> ();

      if (t == null) {
         Transform p = col.transform.parent;

         if (p != null) {
            t = p.GetComponent<WaterToken> ();
         }
      }
      return t;
   }

   private void AddRelatedToken (WaterToken token, Collider col, WaterTokenArea area)
   {
      WaterToken t = token;
      bool found = false;
      bool modify = false;

      for (int i = 0; i < colliderInfos.Count; i++) {
         ColliderInfo info = colliderInfos [i];

         // Marks that this token is already tracked through some collider. The loop can stop early
         // when the collider matches, but in that case the token was already seen, because each
         // collider is stored with one token.
         if (info.Token == t) {
            found = true;
         }
         // A collider can enter more than once, for example through several areas, so repeat
         // entries raise the count instead of adding a duplicate entry.
         if (info.collider == col) {
            info.count++;
            modify = true;
            break;
         }
      }
      if (!modify) {
         colliderInfos.Add (new ColliderInfo (t, col));
      }

      if (!found) {
         tokenInfos.Add (new TokenInfo () { token = t });
      }

      if (area != null) {
         // Only for ring pieces on a containsN piece, an area whose name contains "Left" or
         // "Right" counts toward self or other assist. These counters drive the ring push in
         // HandleRingAssist.
         if (t.affected == FluidAffected.Torrus && containsN) {
            TokenInfo tokenInfo = tokenInfos.Find ((info) => info.token == t);

            if (area.name.Contains ("Left")) {
               tokenInfo.selfAssistCount++;
               HandleRingAssist (tokenInfo, area, true, false);
            } else if (area.name.Contains ("Right")) {
               tokenInfo.otherAssistCount++;
               HandleRingAssist (tokenInfo, area, true, true);
            }
         }
      }
   }

   private void RemoveRelatedToken (WaterToken token, Collider col, WaterTokenArea area)
   {
      WaterToken t = token;
      int index = -1;
      // Adds up the enter counts across every collider of this token, including the one now
      // leaving. A total of 1 or less means this exit is the last contact.
      int amount = 0;

      for (int i = 0; i < colliderInfos.Count; i++) {
         ColliderInfo info = colliderInfos [i];

         if (info.Token == t) {
            amount += info.count;

            if (info.collider == col && index == -1) {
               index = i;
            }
         }
      }

      if (index != -1) {
         ColliderInfo colInfo = colliderInfos [index];

         colInfo.count--;

         if (colInfo.count == 0) {
            // Unordered removal; the order of colliderInfos is never relied on.
            colliderInfos.SwitchingRemoveAt (index);
         }

         TokenInfo infoToRemove = tokenInfos.Find ((info) => info.token == t);

         if (area != null) {
            if (t.affected == FluidAffected.Torrus && containsN) {
               if (area.name.Contains ("Left")) {
                  infoToRemove.selfAssistCount--;
                  HandleRingAssist (infoToRemove, area, false, false);
               } else if (area.name.Contains ("Right")) {
                  infoToRemove.otherAssistCount--;
                  HandleRingAssist (infoToRemove, area, false, true);
               }
            }
         }

         // The token stays related while any other collider or area still holds it.
         if (amount <= 1) {
            tokenInfos.Remove (infoToRemove);
         }

         return;
      }

      // Reached only when an exit arrives for a collider that has no matching enter.
      Debug.LogWarning ("WaterToken.RemoveRelatedToken(): Can't reach here");
   }

   private void PrepareForceAffected ()
   {
      switch (affected) {
      case FluidAffected.None:
         break;
      case FluidAffected.Point:
         forceApplyPoint.Add (new Vector3 (0, 0, 0));
         break;
      case FluidAffected.Ball:
         forceApplyPoint.Add (new Vector3 (0, 0, 0.1f));
         forceApplyPoint.Add (new Vector3 (0, 0, 0.5f));
         forceApplyPoint.Add (new Vector3 (-0.433f, 0, -0.25f));
         forceApplyPoint.Add (new Vector3 (0.866f, 0, -0.25f));
         break;
      case FluidAffected.Box:
         forceApplyPoint.Add (new Vector3 (-0.5f, 0, 0));
         forceApplyPoint.Add (new Vector3 (0.5f, 0, 0));
         forceApplyPoint.Add (new Vector3 (0, 0, -0.5f));
         forceApplyPoint.Add (new Vector3 (0, 0, 0.5f));
         forceApplyPoint.Add (new Vector3 (0, 0.5f, 0));
         forceApplyPoint.Add (new Vector3 (0, -0.5f, 0));
         break;
      case FluidAffected.Block:
         forceApplyPoint.Add (new Vector3 (-1.5f, 0, 0));
         forceApplyPoint.Add (new Vector3 (1.5f, 0, 0));
         forceApplyPoint.Add (new Vector3 (0, 0.5f, 0));
         forceApplyPoint.Add (new Vector3 (0, -0.5f, 0));
         break;
      case FluidAffected.Torrus:
         forceApplyPoint.Add (new Vector3 (-0.2f, 0.2f, 0));
         forceApplyPoint.Add (new Vector3 (0.2f, 0.2f, 0));
         forceApplyPoint.Add (new Vector3 (0, -0.3f, -0.3f));
         forceApplyPoint.Add (new Vector3 (0, -0.3f, 0.3f));
         break;
      case FluidAffected.TriBlock:
         // A triangle of unit side scaled by 1.5; 0.57735 and 0.2886751 are the distances 1/√3 and
         // 1/(2√3) from its centre.
         forceApplyPoint.Add (new Vector3 (0, 0.57735f, 0) * 1.5f);
         forceApplyPoint.Add (new Vector3 (-0.5f, -0.2886751f, 0) * 1.5f);
         forceApplyPoint.Add (new Vector3 (0.5f, -0.2886751f, 0) * 1.5f);
         break;
      }
   }

   private void PrepareColliders ()
   {
      CollectCollider (myTransform);
   }

   private void CollectCollider (Transform node)
   {
      // Inactive branches are skipped, and disabled colliders are not cached. SetCollidersEnable
      // later touches only the cached ones.
      if (!node.gameObject.activeSelf) {
         return;
      }

      Collider c = node.GetComponent<Collider> ();

      if (c != null && c.enabled) {
         collidersCache.Add (c);
      }

      for (int i = 0; i < node.childCount; i++) {
         CollectCollider (node.GetChild (i));
      }
   }

   private void SetCollidersEnable (bool enable)
   {
      for (int i = 0; i < collidersCache.Count; i++) {
         collidersCache [i].enabled = enable;
      }
   }

   private bool CheckGoal_TopOriented ()
   {
      if (!goalTopOriented) return true;

      Vector3 pointingDir = myTransform.TransformDirection (Vector3.up);

      // The piece's up axis must be within about 37 degrees of world up (cos 0.8).
      if (Vector3.Dot (Vector3.up, pointingDir) < 0.8f) {
         return false;
      }

      return true;
   }

   private void PreparePump ()
   {
      gifPosition = transform.position;
   }

   private void PrepareCounter ()
   {
      counter = myTransform.FindChildComponent<WaterTokenCounter> ("Counter");

      if (counter == null) {
         return;
      }

      SetCounter (goalAmount);
   }

   private void SetCounter (int value)
   {
      if (counter == null) {
         return;
      }
      if (counter.counter == value) {
         return;
      }

      int backup = counter.counter;

      counter.counter = value;

      // One event is sent at once for each unit the counter went down, and the rest are sent 0.1 s
      // apart. Example: a drop from 5 to 2 sends one event now and two reserved ones. An increase
      // sends none.
      if (value < backup) {
         GameSystem.Dispatch (new GoalCounterIncreased (), null, this);

         for (int i = 1; i < backup - value; i++) {
            GameSystem.ReserveDispatch (0.1f, new GoalCounterIncreased (), null, this);
         }
      }
   }

   private bool CheckGoal_InArea ()
   {
      if (!goalInAreas) return true;

      for (int i = 0; i < tokenInfos.Count; i++) {
         WaterToken current = tokenInfos [i].token;

         if (current.IsStableInArea (this)) {
            // A Glass container accepts any colour; any other container must match this piece's
            // colour.
            if (current.color != ColorType.Glass) {
               if (current.color != color) {
                  continue;
               }
            }

            return true;
         }
      }

      return false;
   }

   private bool CheckGoal_NotInArea ()
   {
      if (!goalNotInAreas) return true;

      for (int i = 0; i < tokenInfos.Count; i++) {
         WaterToken current = tokenInfos [i].token;

         if (current.IsInArea (this)) {
            return false;
         }
      }

      return true;
   }

   private bool CheckGoal_PassThrogh ()
   {
      if (!goalPassThrough) return true;

      return goalPassThroughAmount == goalAmount;
   }

   private bool CheckGoal_ContainsN ()
   {
      if (!containsN) return true;

      return goalAmount <= goalPassThroughAmount;
   }

   private float CalculateCollisionSoundVolume (Collision c)
   {
      float sqrMagnitude = c.relativeVelocity.sqrMagnitude;
      float maxVolumeVelocity = TempVariable.cg_SoundValue.soundStartVelocityForCollision;

      // Both sides are squared, so the volume grows with the square of the impact speed. Example:
      // with a full-volume speed of 10, a 5 m/s hit gives 25/100 = 0.25, and anything at 10 or
      // more is clamped to 1.
      maxVolumeVelocity *= maxVolumeVelocity;

      return Mathf.Clamp01 (sqrMagnitude / maxVolumeVelocity);
   }

   private void ReplaceMaterial (Transform node, Material material)
   {
      Renderer c = node.renderer;

      if (c != null && c.sharedMaterial != material) {
         c.sharedMaterial = material;
      }

      for (int index = 0; index < node.childCount; index++) {
         ReplaceMaterial (node.GetChild (index), material);
      }
   }

   private bool CheckCollision (Transform node)
   {
      if (!node.gameObject.activeSelf) {
         return false;
      }

      SphereCollider c = node.GetComponent<SphereCollider> ();

      if (c != null && !c.isTrigger) {
         // The sphere radius is scaled by the x scale only; this matches the collider only when
         // the node is scaled uniformly.
         float r = c.radius * node.lossyScale.x;
         Vector3 p = node.TransformPoint (c.center);

         if (Physics.CheckSphere (p, r, searchLayer)) {
            return true;
         }
      }

      CapsuleCollider cc = node.GetComponent<CapsuleCollider> ();

      if (cc != null && !cc.isTrigger) {
         Vector3 begin = GetCapsulePoint (cc, -1);
         begin = node.TransformPoint (begin);

         Vector3 e = GetCapsulePoint (cc, 1);
         e = node.TransformPoint (e);

         // The capsule radius is scaled by the y scale only, so non-uniform scaling changes the
         // probed volume compared with the real collider.
         float r = cc.radius * node.lossyScale.y;
         Collider[] candidates = Physics.OverlapSphere (begin, r, searchLayer);

         if (candidates.Length > 0) {
            return true;
         }

         Vector3 d = e - begin;
         float dl = d.magnitude;
         float l = (r * 2);
         float rl = dl - l;
         // Number of intermediate probe spheres between the two end spheres. Example: length 3,
         // radius 0.5 gives l = 1, rl = 2, step = 2, so probes sit at one third and two thirds of
         // the segment. If the axis is shorter than one diameter, step is zero or negative and
         // only the end spheres are tested.
         int step = Mathf.CeilToInt (rl / l);

         for (int k = 0; k < step; k++) {
            Vector3 p = begin + d * (k + 1) / (step + 1);

            candidates = Physics.OverlapSphere (p, r, searchLayer);
            if (candidates.Length > 0) {
               return true;
            }
         }

         candidates = Physics.OverlapSphere (e, r, searchLayer);
         if (candidates.Length > 0) {
            return true;
         }
      }

      for (int j = 0; j < node.childCount; j++) {
         if (CheckCollision (node.GetChild (j))) {
            return true;
         }
      }

      return false;
   }

   // The centre of the capsule's end sphere on one side (-1 begin, 1 end), in the collider's space.
   private static Vector3 GetCapsulePoint (CapsuleCollider cc, int side)
   {
      Vector3 axis = cc.direction == 0 ? Vector3.right : cc.direction == 1 ? Vector3.up : Vector3.forward;
      float half = Mathf.Max (0, cc.height * 0.5f - cc.radius);
      return cc.center + axis * (half * side);
   }

   private void DebugOutputColliders (Transform node, Collider[] cs)
   {
      Debug.Log ("Colliding: " + node.name);

      for (int i = 0; i < cs.Length; i++) {
         Debug.Log ("   " + cs [i].name);
      }
   }

   private void UpdateGoalCounter ()
   {
      if (!isGoalOriented) {
         return;
      }

      if (containsN) {
         // Taken before the recount so that a counter update is sent only when the remaining
         // amount actually changed. The amount after the recount is clamped at zero.
         int before = goalAmount - goalPassThroughAmount;

         UpdateGoalCounter_ContainsN ();

         int after = System.Math.Max (0, goalAmount - goalPassThroughAmount);

         if (before != after) {
            SetCounter (after);
         }
      }
   }

   private void UpdateGoalCounter_ContainsN ()
   {
      if (!containsN) {
         return;
      }

      // For colours other than Yellow, the count is frozen once the target count equals
      // goalAmount. A Yellow piece recounts every frame.
      if (color != ColorType.Yellow && targetToken.Count == goalAmount) {
         return;
      }

      goalPassThroughAmount = 0;
      targetToken.Clear ();

      // A Disturb piece is always reset to zero progress.
      if (color == ColorType.Disturb) {
         return;
      }

      for (int i = 0; i < tokenInfos.Count; i++) {
         WaterToken t = tokenInfos [i].token;

         if (!t.gameObject.activeSelf) {
            continue;
         }

         if (t.affected != FluidAffected.Torrus) continue;
         if (!IsStableInArea (t)) continue;
         if (t.color != color) continue;

         targetToken.Add (t);
         goalPassThroughAmount++;
      }
   }

   private void UpdateGoalAction ()
   {
      if (isAnimating) {
         return;
      }
      // Each touch queues one action. Only one action runs per frame, and none while an animation
      // is running, so several taps play one after another.
      if (oldTouchCount == newTouchCount) {
         return;
      }

      oldTouchCount++;

      if (hintSource == null) {
         switch (color) {
         case ColorType.Blue:
            Vibration.Play (14);
            MasterAudio.PlaySound ("ObsBlue_Moving", 1, null, 0.4f);
            break;
         case ColorType.Green:
            Vibration.Play (8);
            MasterAudio.PlaySound ("ObsGreen_Moving", 1, null, 0.4f);
            break;
         default:
            Vibration.Play (8);
            break;
         }
      }

      switch (color) {
      case ColorType.Blue:
         StartCoroutine (Coroutine_ProcessGoalAction_Blue ());
         break;
      case ColorType.Green: //Rotate
         StartCoroutine (Coroutine_ProcessGoalAction_Green ());
         break;
      default:
         break;
      }
   }

   IEnumerator Coroutine_ProcessGoalAction_Blue ()
   {
      if (pumpOffset.magnitude < 0.001f)
         yield break;

      isAnimating = true;

      Vector3 m = myTransform.localPosition;
      Vector3 mmm = Vector3.Scale (pumpOffset, myTransform.localScale);

      // The direction alternates with the count, so the piece moves out on one touch and back on
      // the next. The offset is scaled by the local scale and then rotated into the parent's
      // space.
      if (oldTouchCount % 2 == 0) {
         mmm *= -1.0f;
      }
      mmm = myTransform.localRotation * mmm;

      float startTime = Time.timeSinceLevelLoad;

      // If the object is deactivated the loop ends without snapping to the final position.
      while (gameObject.activeSelf) {
         float currentTime = Time.timeSinceLevelLoad;
         float interpolateRatio = (currentTime - startTime) / 1.0f;

         if (1.0 <= interpolateRatio) {
            myTransform.localPosition = m + mmm;
            break;
         }

         interpolateRatio = EaseInOutCubic (0, 1, interpolateRatio);
         myTransform.localPosition = m + mmm * interpolateRatio;

         yield return null;
      }

      isAnimating = false;
   }

   IEnumerator Coroutine_ProcessGoalAction_Green ()
   {
      if (Mathf.Abs (pump) < 0.001f) {
         yield break;
      }

      isAnimating = true;

      Quaternion from = myTransform.localRotation;
      // Rotates by pump degrees about the back axis, applied on top of the current rotation.
      Quaternion to = Quaternion.AngleAxis (pump, Vector3.back) * from;
      float startTime = Time.timeSinceLevelLoad;

      while (myTransform.gameObject.activeSelf) {
         float currentTime = Time.timeSinceLevelLoad;
         float interpolateRatio = (currentTime - startTime) / 1.0f;

         if (1.0 <= interpolateRatio) {
            myTransform.localRotation = to;
            break;
         }

         interpolateRatio = EaseInOutCubic (0, 1, interpolateRatio);
         myTransform.localRotation = Quaternion.Slerp (from, to, interpolateRatio);

         yield return null;
      }

      isAnimating = false;
   }

   private static float EaseInOutCubic (float min, float max, float value)
   {
      // The input is in 0..1. The first half uses an accelerating cubic and the second half a
      // mirrored one. Example: 0.25 gives 0.0625 and 0.75 gives 0.9375.
      value /= .5f;
      max -= min;

      if (value < 1f)
         return max / 2f * value * value * value + min;

      value -= 2f;

      return max / 2f * (value * value * value + 2) + min;
   }

   private void HandleRingAssist (TokenInfo tokenInfo, WaterTokenArea area, bool isAdded, bool isRight)
   {
      if (tokenInfo.token.color != color) {
         return;
      }

      Vector3 up1 = tokenInfo.token.transform.localRotation * Vector3.right;
      Vector3 up2 = myTransform.localRotation * Vector3.up;

      up1.z = 0;
      up1.Normalize ();

      up2.z = 0;
      up2.Normalize ();

      float dotRing = Mathf.Abs(Vector3.Dot (up1, up2));

      // Only rings aligned with this piece's axis to within about 21 degrees (cos 0.93) get the
      // push. The absolute value treats both facings the same.
      if (dotRing < 0.93f) {
         return;
      }

      Vector3 dirAxis = Vector3.zero;
      Vector3 dirPos = Vector3.zero;
      float power = 0;

      if (isAdded) {
         // A push is given on the first entry into a side (count becomes 1 while the other side is
         // 0). On exit it is given when the count drops back from the full three, so the ring is
         // kicked when it starts to enter or leave a full side.
         if (tokenInfo.selfAssistCount == 1 && tokenInfo.otherAssistCount == 0) {
            dirAxis = Vector3.back;
            dirPos = Vector3.right;
            power = TempVariable.cg_CommonValue.coefficientRingForceOne;
         } else if (tokenInfo.selfAssistCount == 0 && tokenInfo.otherAssistCount == 1) {
            dirAxis = Vector3.forward;
            dirPos = Vector3.left;
            power = TempVariable.cg_CommonValue.coefficientRingForceOne;
         }
      } else {
         if (tokenInfo.selfAssistCount == 2 && tokenInfo.otherAssistCount == 0) {
            dirAxis = Vector3.back;
            dirPos = Vector3.right;
            power = TempVariable.cg_CommonValue.coefficientRingForceAll;
         } else if (tokenInfo.selfAssistCount == 0 && tokenInfo.otherAssistCount == 2) {
            dirAxis = Vector3.forward;
            dirPos = Vector3.left;
            power = TempVariable.cg_CommonValue.coefficientRingForceAll;
         }
      }

      if (power != 0) {
         dirAxis *= power;

         tokenInfo.token.rigidbody.AddTorque (dirAxis, ForceMode.Impulse);

         dirPos *= 0.1f;
         // The push leans against this piece's up axis, plus a small sideways part in local space.
         dirPos = -up2 + myTransform.localRotation * dirPos;
         dirPos *= TempVariable.cg_CommonValue.coefficientForceRingAdditionalForce;

         tokenInfo.token.rigidbody.AddForce (dirPos, ForceMode.Impulse);
      }
   }
}
