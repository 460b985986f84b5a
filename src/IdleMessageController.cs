using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;

#region IdleMessageController
/// <summary>
/// Queues messages and dispatches them one per frame while the map is shown and nothing blocks:
/// higher layers, a moving vehicle or the "Nana" layer.
/// </summary>
public class IdleMessageController : Module
{
    private const float DefaultInterval = 1f;

    /// <summary>
    /// Idle 메시지의 핸들러에서 idle 메시지 재등록 요청에 사용하는 메시지
    /// </summary>
    public class RequestEnqueue : Melvezo.MessageBase
    {
        public Melvezo.MessageBase message;
    }

    /// <summary>
    /// 특정한 조건충족시 유휴 상태 메시지를 큰 우선순위로 처리하기 위한 메시지
    /// </summary>
    public class Idle : Melvezo.MessageBase
    {
        public Melvezo.MessageBase message;
    }

    /// <summary>
    /// 맵 컨트롤러
    /// </summary>
    MapController mapController;
    MapController CachedMapController
    {
        get
        {
            if (mapController == null)
            {
                mapController = GameSystem.FindModule<MapController>();
            }
            return mapController;
        }
    }
    /// <summary>
    /// 유휴 메시지 처리중 일때 true
    /// </summary>
    bool isProcessing;
    /// <summary>
    /// 유휴 메시지 처리 프로세스의 갱신주기를 식별하기 위한 값
    /// </summary>
    int refreshCount;
    Queue<RequestEnqueue> idleMessages = new Queue<RequestEnqueue>();
    public bool IsMapShowed
    {
        get
        {
            return isMapShowed;
        }
        private set
        {
            isMapShowed = value;
        }
    }
    bool isMapShowed;

    #region Unity
    public override void OnRegistered()
    {
    }

    public override void Update()
    {
        // Nothing is processed or dispatched while the map is hidden.
        if (IsMapShowed == true)
        {
            UpdateIdleMessages();
        }
    }

    [Melvezo.Handler("Map")]
    public void Handler_Map_UIELayerManager_Showed(UIELayerManager.Showed showed)
    {
        // Hiding the map ends the running coroutine on its next frame; showing it again starts a
        // fresh one.
        IsMapShowed = showed.Visible;
    }
    #endregion
    #region Handeler
    [Handler]
    public void Handler_Enqueue(RequestEnqueue e)
    {
        EnqueueIdleMessage(e);
    }
    #endregion

    #region Dispatch
    public static void Enqueue(MessageBase message, object kSender = null, object kObject = null)
    {
        // The request goes through Dispatch, so the module's handler does the queuing; the sender
        // and object are passed to that dispatch.
        GameSystem.Dispatch(new RequestEnqueue() { message = message }, kSender, kObject);
    }
    #endregion
    #region Method
    private void EnqueueIdleMessage(RequestEnqueue e)
    {
        // Null requests or null messages are dropped.
        if (e == null || e.message == null)
            return;

        idleMessages.Enqueue(e);
    }
    /// <summary>
    /// 맵 상태가 Ready이고 떠있는 팝업(제일 앞에 있는 팝업 제외)이 없을 경우 유휴 상태 메시지 처리가 여기서 가능해짐
    /// </summary>
    /// <returns></returns>
    private bool CanProcessIdleMessages()
    {
        GameObject kPopup = UIELayerManager.FindGameObject("Popup");
        if (kPopup != null)
        {
            // Any active layer whose priority is at least the Popup layer's blocks processing,
            // except "Map" and layers whose name contains "Transition". This check is skipped when
            // there is no Popup object.
            int nSortingOrder = kPopup.GetComponent<UIELayer>().Priority;
            foreach (UIELayer kUIELayer in UIELayerManager.Instance.LayerList)
            {
                if (kUIELayer.gameObject.activeSelf == false)
                    continue;

                if (kUIELayer.Priority < nSortingOrder)
                    continue;

                if (kUIELayer.Name == "Map" || kUIELayer.Name.Contains("Transition"))
                    continue;

                if (kUIELayer.gameObject.activeSelf == true)
                    return false;
            }
        }
        
        // A moving vehicle or a visible "Nana" layer also blocks processing.
        if (CachedMapController != null && CachedMapController.vehicle.isMove)
            return false;

        if (UIELayerManager.GetVisible("Nana") == true)
            return false;

        return true;
    }

    private void UpdateIdleMessages()
    {
        // refreshCount gives each coroutine its id; a coroutine stops once the count no longer
        // matches, so only one loop runs at a time.
        if (!isProcessing)
        {
            refreshCount++;
            isProcessing = true;
            GameSystem.coroutineProcessor.StartCoroutine(Coroutine_ProcessIdleMessages(refreshCount));
        }

        // Idle is dispatched on every frame where the queue is empty and processing is allowed,
        // not just once.
        if (CanProcessIdleMessages() == true && idleMessages.Count == 0)
        {
            GameSystem.Dispatch(new Idle());
        }
    }
    /// <summary>
    /// 유휴 상태 큐 메시지를 처리해야하는 조건과 트리거를 체크 및 관리하고 조건에 맞을 경우 유휴 상태 큐 메시지를 처리함
    /// </summary>
    private IEnumerator Coroutine_ProcessIdleMessages(int refreshID)
    {
        // The first queued message waits at least half a second after the loop starts.
        yield return new WaitForSeconds(0.5f);
        while (IsMapShowed == true && refreshCount == refreshID)
        {
            // At most one message is dequeued per frame and only while the conditions hold, so
            // blocked messages stay queued in order.
            if (CanProcessIdleMessages() && 0 < idleMessages.Count)
            {
                var request = idleMessages.Dequeue();
                Melvezo.GameSystem.Dispatch(request.message, request.First, request.Second);
            }

            yield return null;
        }

        // Clearing the flag lets the next Update start a new loop with a new id.
        isProcessing = false;
    }
    #endregion
}
#endregion
