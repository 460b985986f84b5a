/*
 * Renders one friend row in the ticket send list: a name, a profile photo, and one of three
 * states, namely a send button, a progress indicator or a stamp. stampType picks whether the heart
 * button or the permit button stands for the button state. The photo comes from the friend's
 * cached profile texture when present; otherwise the base loading flow starts once the row enters
 * the clip area. Sending plays a stamp tween followed by a short scale bounce.
 */
using UnityEngine;
using WaterToss;

public class UISendTicketListCustomCell : UIImageBaseCustomCell
{
	public enum State
	{
		Button = 0, 
		Progress, 
		Stamp,
	}
	
	public UILabel friendNameLabel;
	public UIImageButton sendTicketButton;
	public UIImageButton permitButton;
	public UILabel stampLabel;
	public UILabel permitLabel;
	public GameObject progressIndicator;
	public UISprite s_sentFriend;
	public TweenScale stampTweens;
	public UISprite seperateCellLine;
	public SendTicketUIController.Type stampType;

	private Person _person;
	
	/// <summary>
	/// p must not be null; unlike the person setter, this also puts any cached profile texture
	/// straight on the image.
	/// </summary>
	public void SetPerson(Person p)
	{
		_person = p;
		friendNameLabel.text = _person.Name;
	    Texture2D tex = _person.GetProfileTexture();
	    if (tex != null)
	    {
	        imageFake.mainTexture = tex;
            return;
	    }
	}
	
	public Person person
	{
	get
		{
			return _person;
		}
		set
		{
			_person = value;
			if (_person == null)
			{
				return;
			}
			friendNameLabel.text = _person.Name;
		}
	}

	public override void UpdateInClipArea()
	{
		base.UpdateInClipArea();
		DownloadImage();
	}
	
	public void ShowSeperateCellLine(bool bShow)
	{
		seperateCellLine.gameObject.SetActive(bShow);
	}

	public void PlayStampTween()
	{
		// The stamp is shown without randomizing here because the next call applies it with the
		// friend's id hash, the same seed ShowState uses.
		ShowState(State.Stamp, false);
		stampTweens.ResetToBeginning();
		RandomStampMaker.Instance.ApplyRandomStamp(s_sentFriend, _person.Id.GetHashCode());
		// Registered as one-shot, so replaying the tween does not pile up callbacks.
		EventDelegate.Add(stampTweens.onFinished, OnFinishStampTween, true);
		stampTweens.PlayForward();
	}
	
    private const float bounceScale = 0.97f;
    private const float normalScale = 1f;
    private const float bounceDuration = 0.06f;
	private void OnFinishStampTween()
	{
		// The first bounce step ends at full scale; when it finishes, the second step eases back
		// to 0.97 over the same 0.06 seconds.
		TweenScale target = TweenScale.Begin(gameObject, 0.06f, new Vector3(bounceScale, bounceScale, 1));
		target.to = new Vector3(1, 1, 1);
		target.delay = 0f;
		target.method = UITweener.Method.EaseIn;
		target.ignoreTimeScale = false;
		
		EventDelegate.Add(target.onFinished, OnFinishTicketTween1, true);
	}
	
	private void OnFinishTicketTween1()
	{
		TweenScale target = TweenScale.Begin(gameObject, 0.06f, new Vector3(1, 1, 1));
		target.to = new Vector3(bounceScale, bounceScale, 1);
		target.delay = 0f;
		target.method = UITweener.Method.EaseInOut;
		target.ignoreTimeScale = false;
	}
	
	public void ShowState(State state, bool bRandomStamp = true)
	{
		bool bButtonState = false;
		bool bProgressState = false;
		bool bStampState = false;
		// Exactly one flag is set; only the button matching stampType is toggled, and the other
		// button keeps whatever state it had.
		switch(state)
		{
		case State.Button:
			bButtonState = true;
			break;
		case State.Progress:
			bProgressState = true;
			break;
		case State.Stamp:
			bStampState = true;
			break;
		}
		
		// 티켓버튼 처리
		if (stampType == SendTicketUIController.Type.Heart)
		{	// 하트 전송
			sendTicketButton.gameObject.SetActive(bButtonState);
		}
		else
		{	// 퍼밋 전송
			permitButton.gameObject.SetActive(bButtonState);
		}

		progressIndicator.SetActive(bProgressState);
		s_sentFriend.gameObject.SetActive(bStampState);
		
		if(bStampState && bRandomStamp)
		{
			// Needs person set, since the stamp look is seeded from the id's hash.
			RandomStampMaker.Instance.ApplyRandomStamp(s_sentFriend, person.Id.GetHashCode());
		}
	}

	protected override void StartLoadImage()
	{
		Texture2D tex = _person.GetProfileTexture();
		if (tex != null)
		{
			// The cached texture is shown without being stored as loaded, so it is applied again
			// on each clip-area update.
			SetTextureForce(tex);
			return;
		}
		
		base.StartLoadImage();
	}
	
	protected override bool IsReadyLoadImage()
	{
		if(base.IsReadyLoadImage() == false)
		{
			return false;
		}
		
		if(_person == null)
		{
			return false;
		}
		
		return true;
	}
}
