/*
 * Turns Unity's renderer visibility callbacks into Culled messages sent through
 * GameSystem.Dispatch. Each message is tagged with the key set by RegisterName, so receivers can
 * tell which object changed.
 */
using UnityEngine;

/************************************
 * 카메라에서 6면체 연산을 해서 Cull할지 말지 결정하는 함수들에 반응하기 위한 스크립트 */
namespace Melvezo
{
    public class CullListener : MonoBehaviour
    {

        /// <summary>
        /// Stays null until RegisterName sets it; messages are still dispatched with a null key.
        /// </summary>
        public object KeyName = null;


        public class Culled : MessageBase
        {
            public bool Visible = false;
        }





        /***************************************************/
        void OnBecameVisible()
        {
            GameSystem.Dispatch(new Culled() { Visible = true }, KeyName, this);
        }





        /***************************************************/
        void OnBecameInvisible()
        {
            Culled message = new Culled();
            message.Visible = false;
            GameSystem.Dispatch(message, KeyName, this);
        }





        /**********************************
		 * Cull Listener를 시스템의 메시지 연결 테이블에 등록합니다.
		 */
        public static void RegisterName (GameObject Obj, object Name)
        {
            // An existing listener is reused, so a second call on the same object replaces the key
            // instead of adding another component.
            CullListener Listener = Obj.GetComponent<CullListener>();

            if (Listener == null)
            {
                Listener = Obj.AddComponent<CullListener>();
            }

            Listener.KeyName = Name;
        }
    }
}
