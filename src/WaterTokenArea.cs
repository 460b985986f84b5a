using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Melvezo;

// 워터 토큰 Match 인식 영역.
public class WaterTokenArea : MonoBehaviour
{
	public int zOrder;					// 시퀀스 배치 순서; 0 = 시퀀스 영역 아님.
	public bool swirlAllowed = false;   // 동일한 깊이의 WaterTokenArea 사이에서 이동을 허용하는지.

	public bool isSequenced {
		get {
			return zOrder > 0;
		}
	}

    const float sequencedBreakTimeout = 1.0f;   // 시퀀스 파괴 시간

    public List<TokenInfo> tokens = new List<TokenInfo>(); // 물 토큰 정보 리스트.
    public int totalCountTest = 0;  // 테스트용 변수
	public bool isSealed;				// 봉인 여부.

	public int expectedItemCount = 1;	// 예정 힌트 아이템 갯수.

    // 물 토큰에 대한 영역 정보.
    public class TokenInfo
    {
		public WaterToken		token;				// 물 토큰.
		public Collider 		collider;			// 충돌한 콜리더.
		public float 			lastUpdateTime = 0;	// 마지막 갱신 시각.
        public bool shouldExit = true;      // 영역 탈출 체크가 필요한지 여부.

		public TokenInfo(WaterToken a, Collider c) {
			this.collider = c;
			this.token = a;
			this.lastUpdateTime = Time.timeSinceLevelLoad;
            shouldExit = true;
        }
    }
    private WaterToken parentToken; // 자기 영역을 관리하는 물방울 정보.

	// Use this for initialization
	void Awake() {
        // Requires a parent transform, or this line throws before the null check runs.
        parentToken = transform.parent.GetComponent<WaterToken> ();
		if (parentToken == null) {
			Debug.LogError("WaterTokenArea.Awake(): No Parent WaterToken");
		}
	}

    // Update is called once per frame
    void Update () {
        // 인식 대상 토큰 수 계산.
		totalCountTest = tokens.Count;
    }

    // 트리거 영역에 들어옴.
    void OnTriggerEnter(Collider collider) {
        WaterToken token = GetToken(collider);
        if (token != null) {
			TokenInfo	tokenInfo = AddToken(token, collider);

			// 이전 순서의 영역을 거치지 않고 들어온 경우 탈출 시 시퀀스 파괴 처리를 하지 않음.
			if (isSequenced && zOrder > 1 && !parentToken.IsInSequencedArea(zOrder - 1, token)) {
				tokenInfo.shouldExit = false;
			}
			// 영역 진입 알림
			parentToken.OnAreaTriggerEnter(this, token, collider);
        }
    }

    // 트리거 영역을 벗어남.
    void OnTriggerExit(Collider collider) {
        WaterToken token = GetToken(collider);
        if (token != null) {
            // 영역 탈출 알림.
			parentToken.OnAreaTriggerExit(this, token, collider);
			// 영역 리스트에서 제거됨.
            TokenInfo tokenInfo = RemoveToken(token, collider);
            // A null result means no entry matched this drop and collider, so no sequence handling
            // is done.
            if (tokenInfo	== null) {
                return;
            }
			if (isSequenced && tokenInfo.shouldExit) {
                // 시퀀스 배치 파괴 처리.
				parentToken.OnSequencedAreaExit(zOrder, token);
			}
        }
    }

    /// <summary>
    /// True only when the drop has stayed longer than sequencedBreakTimeout (1 second) since its
    /// entry was added, for example added at 3.0 and checked at 4.2.
    /// </summary>
    public bool StableContain(WaterToken currentToken) {
		float now = Time.timeSinceLevelLoad;

		foreach (TokenInfo tokenInfo in tokens) {
			if (tokenInfo.token == currentToken) {
				if (tokenInfo.lastUpdateTime + sequencedBreakTimeout < now) {
					// 시간을 오래 머무름.
					return true;
				}
			}
		}
		return false;
    }

	public bool Contain(WaterToken currentToken) {
		return tokens.Any(tokenInfo => tokenInfo.token == currentToken);
	}

    // 콜리더의 gameObject 또는 상위 객체에서 WaterToken 찾아 리턴.
    // 콜리더가 WaterToken 객체의 자식일 수 있기 때문에 필요함.
    private WaterToken GetToken(Collider collider) 
    {
        // Looks only at the collider's object and its direct parent, so a WaterToken placed two or
        // more levels higher is not found.
        WaterToken token = collider.GetComponent<WaterToken> ();
        if (token == null) {
            Transform parent = collider.transform.parent;
            if (parent != null) {
                token = parent.GetComponent<WaterToken>();
            }
        }
        return token;
    }

    // WaterToken을 영역 리스트에 추가. 이미 있으면 기존 객체 리턴.
    private TokenInfo AddToken(WaterToken token, Collider c) {
        // Entries are keyed by drop and collider together, so a drop with several colliders can
        // hold several entries, and a repeated enter keeps the original lastUpdateTime.
        foreach (TokenInfo tokenInfo in tokens) {
            if (tokenInfo.token == token && tokenInfo.collider == c) {
                // 이미 리스트 존재.
                return tokenInfo;
            }
        }
        // 새로운 리스트.
        TokenInfo newInfo = new TokenInfo(token, c);
        tokens.Add (newInfo);
        return newInfo;
    }

    // 영역 리스트에서 token을 지움.
    private TokenInfo RemoveToken(WaterToken token, Collider c) {
        for (int i = 0; i < tokens.Count; i++ ) {
            TokenInfo tokenInfo = tokens[i];
            if (tokenInfo.token == token && tokenInfo.collider == c) {
                // 리스트 찾았음.
                tokens.SwitchingRemoveAt(i);
                return tokenInfo;
            }
        }
        return null;
    }
}
