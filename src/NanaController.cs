using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Random = UnityEngine.Random;

//
// 나나 컨트롤러
//
public class NanaController : MonoBehaviour
{   
    //
    // 캐릭터의 애니메이션 종류
    //
    public enum AnimationType
    {
        Idle,
        Stand,
        Start,              // 타이틀화면에서 걸어나오는 애니메이션
        MajorCityStart,     // 메이저 도시 진입화면에서 걸어나오는 애니메이션
        Bow,                // 백작에게 인사
        Walk,               // 걷기
        Think,              // 무언가를 생각하는 모션
        Clear,              // 스테이지 클리어
        Fail,               // 스테이지 실패
        ChangeCostume,          // 옷갈아입는 ing
        StartChangeCostume,     // 옷갈아입기 시작
        Welcome,            // 자동차에서 나오기
    };

    //
    // define
    //
    public const string c_defaultModel = "Nana_Uniform_White";
    const string c_loopStr = "_loop";
    const float c_defaultAngle = 180.0f;


    //
    // inner classes
    //
    class AnimationSequence
    {
        public string     animName;         // 애니메이션 이름
        public string     loopAnimName;     // 루프 애니메이션 이름        
    }


    //
    // internal members
    //
    [SceneInjection("NanaRoot", "Base")]
    GameObject     nanaBase;
    
    [SceneInjection("NanaRoot", "NanaLocation")]
    Transform      nanaLocation;
    
    NanaModel                                   nanaModel;          // 현재 나나 모델
    StringList                                  modelNameList;      // 나나 모델 리스트(리소드로 등록되어 있는 모델 이름들)    
    Dictionary<AnimationType, int>              animTypeRange = new Dictionary<AnimationType, int>();       // 애니메이션 종류별 부르기 가능한 애니메이션 개수 저장    
    Dictionary<string, AnimationSequence>       animSequenceTable = new Dictionary<string, AnimationSequence>();    
    GameObject                                  persistBase;        // 나나 유니폼에 붙어있는 본들
    Animation                                   anim;                // 재생기    
    string                                      currentModelName = string.Empty;    // 현재 나나 모델 이름





    void Awake()
    {
        // 씬 아래에 나나 리소드 집합을 찾아서 설정
        SceneInjector.Inject(this);

        // 나나 기본틀은 숨기기
        if (nanaBase != null)
        {
            nanaBase.SetActive(false);
        }

        // 나나의 위치에는 자식이 없다고 가정하고, 혹시 미리 준비된 자식을 가지고 있다면 숨기기
        if (nanaLocation != null)
        {
            for (int i = 0; i < nanaLocation.childCount; i++)
            {
                nanaLocation.GetChild(i).gameObject.SetActive(false);
            }
        }



        //
        // 다양한 모델이 붙으므로 본을 미리 붙여 유니폼 리소드 안에 있는 본들을 없앤다.
        //

        // 모델 리스트를 불러오기
        modelNameList = Resources.Load<StringList>("NanaCostumeList");

        // persist base 게임 오브젝트 생성
        persistBase = nanaLocation.gameObject.CreateChild("PersistModel");
        
        // 애니메이션 컴포넌트 추가
        anim = persistBase.AddComponent<Animation>();
        // Stops the component from playing on its own. Playback starts only through the action
        // methods.
        anim.playAutomatically = false;        
    }


    void Start()
    {
        // The clips and the default costume, once Awake has made the persistent base.
        LoadResources(nanaBase);
    }





    //
    // 나나의 상태(활동) 변경
    //
    public void Wait()
    {
        PrepareAnimation();
        PlayAnimationWithFade(AnimationType.Idle);
    }

    public void Stand()
    {
        PrepareAnimation();
        PlayAnimationWithFade(AnimationType.Stand);
    }

    public void Welcome()
    {
        PrepareAnimation();
        StartCoroutine(CoroutineWelcome());
    }


    public void WalkInAndWait(float targetAngle, bool startFromStart)
    {
        PrepareAnimation();
        StartCoroutine(CoroutineWalkInAndWait(targetAngle, startFromStart));
    }


    public void Bow()
    {
        PrepareAnimation();
        StartCoroutine(CoroutineBow());
    }


    public void Think()
    {
        PrepareAnimation();
        PlayAnimationWithFade(AnimationType.Think);
    }


    public void Clear()
    {        
        PrepareAnimation();
        StartCoroutine(CoroutineClear());
    }


    public void Fail()
    {        
        PrepareAnimation();
        StartCoroutine(CoroutineFail());
    }


    public void ChangeCostume(bool initial)
    {
        PrepareAnimation();
        StartCoroutine(CoroutineChangeCostume(initial));
    }


    
    /// <summary>
    /// Registers every animation type's clips on the shared Animation, then loads the default
    /// costume. It should run once, after Awake has created the persistent base.
    /// </summary>
    public void LoadResources(GameObject targetObj)
    {
        Transform t = targetObj.transform;
        foreach(AnimationType e in System.Enum.GetValues(typeof(AnimationType)))
        {
            LoadClips(e, t);
        }

        LoadNana(c_defaultModel);
    }


    /// <summary>
    /// Loads a costume by its name in NanaCostumeList. It does nothing when the name is empty, the
    /// list is missing, the name is unknown, or the model is already current.
    /// </summary>
    public void LoadNana(string modelName)
    {
        string modelNameLower = modelName;
        if (string.IsNullOrEmpty(modelNameLower))
        {
            return;
        }

        if (modelNameList == null)
        {
            return;
        }

        modelNameLower = modelNameLower.ToLower();

        //
        // 현재 모델과 같은 모델이면 무시
        //
        if (modelNameLower == currentModelName.ToLower())
        {
            return;
        }


        //
        // 모델 이름으로 찾기
        //
        int index = modelNameList.strList.FindIndex(o => o.ToLower() == modelNameLower);
        if (index == -1)
        {
            Debug.LogWarning(string.Format("NanaController.LoadNana() : model not found : {0}", modelNameLower));
            return;
        }

        // 모델 인덱스으로 로드
        LoadNana(index);
    }



    /// <summary>
    /// 씬 안에서 나나의 전체적인 각도를 변경 (Start 씬에서 씬 트랜지션을 하드코딩으로 만들었기 때문에 임시로 넣었다.)
    /// </summary>
    /// <param name="angle"></param>
    public void SetAngle(float angle)
    {
        this.nanaLocation.localRotation = Quaternion.Euler(0.0f, angle, 0.0f);
    }



    //
    // helper functions
    //

    // action + index 이름을 반환
    string GetAnimationName(AnimationType type, int index)
    {
        return string.Format("{0}{1}", type.ToString(), index);
    }



    // 대상 타입의 클립을 Load
    void LoadClips(AnimationType type, Transform root)
    {
        // Expects a child named exactly after each enum value. If one is missing, t is null and
        // the loop throws.
        Transform t = root.FindChild(type.ToString());
        Dictionary<string, AnimationClip> table = new Dictionary<string, AnimationClip>();

        // 지정된 타입에 속한 자식들
        for (int i = 0; i < t.childCount; i++)
        {
            // 애니메이션을 찾아내기 위해 자식 안을 뒤적뒤적..
            Transform child = t.GetChild(i);
            Animation anim = child.animation;
            if (anim == null)
            {
                continue;
            }

            int count = 0;
            foreach (AnimationState state in anim)
            {
                AnimationClip clip = state.clip;

                count++;

                //
                // 애니메이션 안에는 클립이 하나만 있어야 한다
                //  (다수의 클립이 있을 경우, 대표클립을 명시하는 방법이 필요하다)
                //
                if (1 < count)
                {
                    Debug.LogWarning(string.Format("NanaController.LoadClips() : {0} : multiple clips in an animation", anim.name));
                    break;
                }

                // 소문자로 치환해서 테이블에 저장
                string lo = anim.name.ToLower();
                if (table.ContainsKey(lo))
                {
                    //
                    // 이런 일은 없어야 한다. (나나 프리팹 만들때 모델별로 이름이 누락되지 않고 정확한지 꼼꼼하게 체크해야 한다.)
                    //
                    Debug.LogWarning(string.Format("NanaController.LoadClips() : {0} : name conflicts", anim.name));
                    break;
                }

                table.Add(lo, clip);
            }
        }


        //
        // 애니메이션이 루프인지 아닌지를 식별하여 대표키의 리스트를 만든다 (_loop 가 아니고 _again 도 아닌것만 수집)
        //
        int currentIndex = 0;
        // Index numbers follow the dictionary's enumeration order, so "Bow0", "Bow1" and so on map
        // to clips in that order, not by clip name. Keys holding "_loop" or "_again" get no index
        // of their own. A "_loop" key is attached to its base key only when that exact name plus
        // "_loop" exists.
        foreach (KeyValuePair<string, AnimationClip> each in table)
        {
            // 루프는 건너뛰기
            if (each.Key.Contains(c_loopStr))
            {
                continue;
            }

            if (each.Key.Contains("_again"))
            {
                continue;
            }

            // 리스트에 추가
            AnimationSequence sequence = new AnimationSequence();
            sequence.animName = GetAnimationName(type, currentIndex);

            // 루프 여부
            string loop = each.Key + c_loopStr;
            if (table.ContainsKey(loop) == true)
            {
                sequence.loopAnimName = loop;
            }

            // Dictionary.Add throws on a duplicate key. Calling LoadResources a second time would
            // therefore fail on the first type that already has clips.
            animSequenceTable.Add(sequence.animName, sequence);
            currentIndex++;


            // legacy animation에 애니메이션을 더하기 위해 리드시 이름 부여
            this.anim.AddClip(each.Value, sequence.animName);


            if (sequence.loopAnimName.IsNullOrEmpty() == false)
            {                
                // 루프도 더한다.
                this.anim.AddClip(table[sequence.loopAnimName], sequence.loopAnimName);
            }
        }
        

        // 없으면(다른 모델이 그 액션만 제공하는 경우는 없으므로 이런 경우는 없어야 한다.)
        if (currentIndex == 0)
        {                        
            return;
        }

        // 새로운 타입이면 리스트에 추가
        animTypeRange[type] = currentIndex;
    }


    
    // 애니메이션 재생할 인덱스를 측정
    int RandomModelIndex(int range)
    {
        // 없으면 0
        if (range == 0)
        {
            return 0;
        }

        // 지정된 모델이 있으면
        if (TempVariable.s_nana.specificModel != -1)
        {
            // A forced index is clamped to the last valid one. For example, forcing 5 with range 3
            // returns 2. -1 means no forced value.
            return Mathf.Min(TempVariable.s_nana.specificModel, range - 1);
        }

        // 여기까지면 지정된 애니메이션이 없기 때문에 랜덤
        return Random.Range(0, range);
    }

    
    
    // 애니메이션 재생할 인덱스를 측정
    int RandomAnimationIndex(int range)
    {
        // 없으면 0
        if (range == 0)
        {
            return 0;
        }

        // 지정된 애니메이션이 있으면
        if (TempVariable.s_nana.specificAnimation != -1)
        {
            // Same clamping as RandomModelIndex, but driven by the forced animation setting.
            return Mathf.Min(TempVariable.s_nana.specificAnimation, range - 1);
        }

        // 여기까지면 지정된 애니메이션이 없기 때문에 랜덤
        return Random.Range(0, range);
    }





    //
    // action functions
    //

    private string PlayAnimation(AnimationType type, int actionIndex = -1)
    {
        if (anim == null)
        {
            Debug.LogWarning("NanaController.PlayAnimation() : anim is null");
            return string.Empty;
        }

        if (!animTypeRange.ContainsKey(type))
        {
            Debug.LogWarning("NanaController.PlayAnimation() : no clips");
            return string.Empty;
        }


        // 인덱스가 없으면 랜덤으로 뽑는다.
        if (actionIndex == -1)
        {
            actionIndex = RandomAnimationIndex(animTypeRange[type]);
        }



        // 시나리오 테이블에서 애니메이션 클립 찾기
        string specAnim = GetAnimationName(type, actionIndex);

        // 재생
        anim.Play(specAnim);

        return specAnim;
    }


    // 그냥 애니메이션 플레이 코루틴 함수... 이름 어떻게 바꿔야 할까..
    private string PlayAnimationWithFade(AnimationType type, int actionIndex = -1)
    {        
        // 나나가 로드되지 않은 상황이면 리턴 (actionIndex에 값을 넣어준다면 어쩔 수 없는 상황이겠지만, 에러처리 대충해둔다.)
        if (anim == null)
        {
            return string.Empty;
        }

        if (!animTypeRange.ContainsKey(type))
        {
            return string.Empty;
        }


        // 인덱스가 없으면 랜덤으로 뽑는다.
        if (actionIndex == -1)
        {
            actionIndex = RandomAnimationIndex(animTypeRange[type]);
        }

        
        // 시나리오 테이블에서 애니메이션 클립 찾기
        string specAnim = GetAnimationName(type, actionIndex);

        // 영어권은 절하는 모션만 다르다
        if (LocaleConfig.m_isEnglishLocale == true)
        {
            if (specAnim == "Bow0")
                specAnim = "Bow2";
            else if (specAnim == "Welcome0")
                specAnim = "Bow1";
        }
        

        // 재생
        anim.CrossFade(specAnim);
        
        return specAnim;
    }


    // 애니메이션 중지
    private void StopAnimation()
    {
        if (anim == null)
        {
            return;
        }

        anim.Stop();
    }



    // 코루틴 정지와 나나 상태 최기화
    private void StopCoroutine()
    {
        // StopAllCoroutines also ends the endless Clear/Fail loop.
        StopAllCoroutines();

        if (nanaModel != null)
        {
            nanaModel.SetFace(NanaModel.FaceType.Default);
        }
    }


    //
    // animation
    //
    // 주어진 타입과 인덱스에 맞는 애니메이션을 틀어줌
    private IEnumerator CoroutinePlayAnimationWithFade(AnimationType type, int actionIndex = -1)
    {        
        if (anim == null)
        {
            yield break;
        }

        if (!animTypeRange.ContainsKey(type))
        {
            yield break;
        }


        // 인덱스가 없으면 랜덤으로 뽑는다.
        if (actionIndex == -1)
        {
            actionIndex = RandomAnimationIndex(animTypeRange[type]);
        }


        // 시나리오 테이블에서 애니메이션 클립 찾기
        string specAnim = GetAnimationName(type, actionIndex);
        // Throws KeyNotFoundException if a caller passes an actionIndex outside the loaded range.
        // Only the random path is clamped.
        AnimationSequence tableAnim = animSequenceTable[specAnim];



        // 루프 액션이 있으면 본 애니메이션과 루프 액션을 번갈아 반복
        while (true)
        {
            //
            // 특정 애니메이션에는 얼굴표정을 넣는다.
            //
            if (type == AnimationType.Clear && 0.67f < Random.Range(0.0f, 1.0f))
            {
                nanaModel.SetFace(NanaModel.FaceType.Smile);
            }

            //
            // 대상 애니메이션으로 페이드
            //
            anim.CrossFade(specAnim);


            //
            // 애니메이션이 끝날때까지 대기
            //
            yield return new WaitForSeconds(anim.GetClip(specAnim).length);

            nanaModel.SetFace(NanaModel.FaceType.Default);

            // 루프 액션이 없으면 종료
            if (tableAnim.loopAnimName.IsNullOrEmpty())
            {
                yield break;
            }

            // 해당 액션으로 페이드
            anim.CrossFade(tableAnim.loopAnimName);

            yield return new WaitForSeconds(Random.Range(3.0f, 5.0f));
        }
    }


    private IEnumerator CoroutineWelcome()
    {
        if (anim == null)
        {
            yield break;
        }

        string welcomeAnim = PlayAnimationWithFade(AnimationType.Welcome);
        // If Welcome has no clips, welcomeAnim is empty and GetClip returns null, so this line
        // throws.
        yield return new WaitForSeconds(anim.GetClip(welcomeAnim).length);
        PlayAnimationWithFade(AnimationType.Stand);
    }


    // 무대 집중조명으로 들어오는 나나
    private IEnumerator CoroutineWalkInAndWait(float targetAngle, bool startFromStart)
    {
        if (anim == null)
        {
            yield break;
        }



        //
        // 특정 나나가 지정되어 있으면 그 나나로 변경한다.
        //
        if (TempVariable.s_nana.specificNanaController == true && modelNameList != null)
        {
            // 모델 인덱스
            int modelIndex = 0;

            // 지정되어 있지 않으면 랜덤으로 변경
            modelIndex = RandomModelIndex(modelNameList.strList.Count);
            LoadNana(modelIndex);
        }



        // Stays 0 when Master Audio gives no variation, so the walk then starts without delay.
        float audioLength = 0.0f;

        // 사운드
        PlaySoundResult playRes = MasterAudio.PlaySound("Voice_ExcuseMe");
        if (playRes != null && playRes.ActingVariation != null)
        {
            audioLength = playRes.ActingVariation.audio.clip.length;
        }


        //
        // 들어오기 모션 플레이
        //
        string specAnim = PlayAnimation(startFromStart == true ? AnimationType.MajorCityStart : AnimationType.Start);


        
        //
        // 나나가 걷다가 멈추는 모션에서 앞으로 가는 것처럼 보이기 위해 캐릭터를 허리 2m 정도 정도 앞으로 보낸 위치에서 플레이
        //
        Transform animationTransform = this.anim.transform;
        // Shifts the animated root 2 units along local X for one frame, then undoes it after the
        // stop. The walk-in is meant to end at the spotlight, so the offset and the undo below
        // must stay equal.
        animationTransform.localPosition = animationTransform.localPosition + new Vector3(2.0f, 0.0f, 0.0f);   // 애니메이션 가운데 있는 본에 2m 점프

        yield return new WaitForEndOfFrame();        

        //
        // 다시 정 위치로
        //
        anim.Stop();
        // Waits for the "excuse me" voice, minus 0.3 s, before the walk starts. For example, a 1.2
        // s clip gives a 0.9 s wait. A clip shorter than 0.3 s, or no clip, gives no wait.
        yield return new WaitForSeconds(Mathf.Max(0.0f, audioLength - 0.3f));

        // Plays the clip again from its start, because Stop() above rewound it. The position
        // offset is removed in the same frame.
        anim.Play(specAnim);
        animationTransform.localPosition = animationTransform.localPosition - new Vector3(2.0f, 0.0f, 0.0f);


        //
        // 끝나는 중간에 눈깜박임
        //
        // 뻔해 보이지만 중간 텀을 약간 호흡을 넣어준다. (다음 모션이 뭔지 씬단에서 알고 있는데 나나는 그걸 모르고 집계실에 집중해야 하므로 약간의 공백이 필요)
        float ct = 0.0f;
        // Only about 10% of walk-ins get the extra smile beat. In that case the eye or the mouth
        // goes first, chosen 50/50, and the other follows after 0.3 to 0.5 s.
        if (0.9f < Random.Range(0.0f, 1.0f))
        {
            // 한번 깜박인다.
            float term = Random.Range(0.5f, 0.7f);
            yield return new WaitForSeconds(term);
            ct += term;

            bool isNanaEye = Random.Range(0.0f, 1.0f) > 0.5f;

            if (isNanaEye == true)
            {
                nanaModel.SetEye(NanaModel.FaceType.Smile);
            }
            else
            {
                nanaModel.SetMouth(NanaModel.FaceType.Smile);
            }


            float smileTime = 0.0f;
            smileTime = Random.Range(0.3f, 0.5f);

            yield return new WaitForSeconds(smileTime);
            ct += smileTime;

            if (isNanaEye == true)
            {
                nanaModel.SetMouth(NanaModel.FaceType.Smile);
            }
            else
            {
                nanaModel.SetEye(NanaModel.FaceType.Smile);
            }
        }



        //
        // 끝났을 때 대기
        //
        yield return new WaitForSeconds(Mathf.Max(0.0f, anim.GetClip(specAnim).length - ct));
        nanaModel.SetFace(NanaModel.FaceType.Default);
        PlayAnimationWithFade(AnimationType.Idle, 0);
    }



    // 인사 동작
    private IEnumerator CoroutineBow()
    {
        if (anim == null)
        {
            yield break;
        }

        string bowAnim = PlayAnimationWithFade(AnimationType.Bow);

        // 해당 애니메이션 클립이 있을 때만 기다리고 인사말 재생
        if (!string.IsNullOrEmpty(bowAnim))
        {
            // 애니메이션 도는 시간 만큼 기다림
            yield return new WaitForSeconds(anim.GetClip(bowAnim).length);

            // 사운드
            MasterAudio.PlaySound("Voice_ThankYou");
            yield return new WaitForSeconds(0.5f);
        }


        //
        // bow후 idle 상태로 돌아간다.
        //
        PlayAnimationWithFade(AnimationType.Idle);        
    }



    // 스테이지 클리어 액션
    private IEnumerator CoroutineClear()
    {
        if (anim == null)
        {
            yield break;
        }
        
        yield return StartCoroutine(CoroutinePlayAnimationWithFade(AnimationType.Clear));
    }


    // 스테이지 실패 액션
    private IEnumerator CoroutineFail()
    {
        if (anim == null)
        {
            yield break;
        }

        yield return StartCoroutine(CoroutinePlayAnimationWithFade(AnimationType.Fail));
    }


    // 변신!
    private IEnumerator CoroutineChangeCostume(bool initial)
    {
        if (anim == null)
        {
            yield break;
        }


        // 갈아입기 시작하는 중
        if (initial)
        {
            string startState = PlayAnimation(AnimationType.StartChangeCostume);
            if (!string.IsNullOrEmpty(startState))
            {
                yield return new WaitForSeconds(anim.GetClip(startState).length);
            }
        }



        string state = PlayAnimationWithFade(AnimationType.ChangeCostume);
        if (!string.IsNullOrEmpty(state))
        {
            yield return new WaitForSeconds(anim.GetClip(state).length);
        }

        PlayAnimationWithFade(AnimationType.Idle);
    }

    
    //
    // LoadNana
    //
    void LoadNana(int modelNameListIndex)
    {
        if (modelNameList == null)
        {
            return;
        }

        if (modelNameListIndex < 0 || modelNameList.strList.Count <= modelNameListIndex)
        {
            return;
        }



        // 이전 나나가 있으면 제거
        if (nanaModel != null)
        {
            GameObject.DestroyObject(nanaModel.gameObject);
            nanaModel = null;
        }

        

        //
        // 새로운 나나를 로딩해서 붙여넣기
        //
        GameObject res = Resources.Load<GameObject>(modelNameList.strList[modelNameListIndex]);
        if (res == null)
        {
            return;
        }

        GameObject obj = (GameObject) GameObject.Instantiate(res);
        if (obj == null)
        {
            return;
        }

        // 오브젝트가 로드되었다.
        currentModelName = modelNameList.strList[modelNameListIndex];


        // 봐이들로 모델을 로딩
        nanaModel = obj.GetComponent<NanaModel>();

        //
        // 위치 보정
        //
        obj.transform.parent = nanaLocation;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;


        //
        // 애니메이션 일시정지
        //
        anim.Stop();


        // 나나 body 안에 바셀이 되어 있어서 애니메이션 본으로 세팅하는 코드 추가함
        Transform orgBase = nanaModel.Base.transform;
        Transform newBase = persistBase.transform;

        // 타겟 본 하위에 모든 객체를 제거
        newBase.ClearChildren();

        
        //
        // orgBase은 반드시 붙이기 전까지 자식이 있는 상황이어야 한다.
        // 붙이기 작업을 반복하면 자식 목록이 하나씩 줄어드는데, 잘못 루프를 돌리면 같은 객체를 누락시키거나 중복해서 붙일 수 있기 때문에 주의해야 한다.
        //

        // 원래의 본 객체(orgBase)에서 본 객체(newBase)로 자식요소를 옮깁니다.
        for(int i = orgBase.childCount - 1; i >= 0; i--)
        {
            Transform child = orgBase.GetChild(i);
            newBase.AttachChild(child, false);
        }
    }





    /// <summary>
    /// Every public action calls this first. It cancels any running sequence, resets the face and
    /// faces the character forward again, so that actions never overlap.
    /// </summary>
    void PrepareAnimation()
    {
        // 코루틴 정지
        StopCoroutine();



        // 원래 방향
        SetAngle(c_defaultAngle);
    }

}
