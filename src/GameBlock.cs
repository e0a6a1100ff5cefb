using UnityEngine;

// A block of the shown board: the LogicBlock plus its sprites, made from Resources/GameElements/Block under
// GameLogic.m_capsPool. GameLogic places m_blockTransform each frame from the block's cell and offsets.
public class GameBlock : LogicBlock
{
    private const float ImpactDuration = 0.3f;

    public Transform m_blockTransform;
    public UISprite m_blockSprite;
    public UISprite m_shadowSprite;
    public UISprite m_addColorSprite;
    public UISprite m_mirrorSprite;
    public UISprite m_eye;
    public FramedSprite m_eyeAnim;
    public UISprite m_frontImg;
    public UILabel m_hp;
    public Animation m_animation;

    public string EatEffectName = string.Empty;
    public string EatAudio;
    public string EatAnimationName;
    public bool EatProgressAdded;
    public bool DisplayHp = true;
    public float m_dropDownStartTime;
    public float m_winkstartTime;
    public int m_invisibleBeforeY = -1;
    public Vector2 m_impactMove;

    private Vector2 m_impact;
    private float m_impactStartTime = -1f;

    public GameBlock(GameArea area)
    {
        m_myArea = area;
        GameObject go = Object.Instantiate(Resources.Load("GameElements/Block")) as GameObject;
        m_blockTransform = go.transform;
        m_blockTransform.parent = GameLogic.Singleton.m_capsPool.transform;
        m_blockTransform.localScale = Vector3.one;
        m_blockTransform.localPosition = new Vector3(2000f, 2000f);
        m_shadowSprite = m_blockTransform.Find("Shadow").GetComponent<UISprite>();
        m_blockSprite = m_blockTransform.Find("Img").GetComponent<UISprite>();
        m_animation = m_blockSprite.GetComponent<Animation>();
        m_addColorSprite = m_blockTransform.Find("Img/AddColor").GetComponent<UISprite>();
        m_eye = m_blockTransform.Find("Img/Eye").GetComponent<UISprite>();
        m_eyeAnim = m_eye.GetComponent<FramedSprite>();
        m_frontImg = m_blockTransform.Find("Img/Front").GetComponent<UISprite>();
        m_hp = m_blockTransform.Find("Img/Hp").GetComponent<UILabel>();
    }

    public override void RefreshBlockSprite()
    {
        base.RefreshBlockSprite();
        int c = (int)color;
        string name;
        switch (special)
        {
            case TSpecialBlock.Normal:
                name = "Item" + c;
                break;
            case TSpecialBlock.EatLineDir0:
                name = "Line" + c + "_0";
                break;
            case TSpecialBlock.EatLineDir1:
                name = "Line" + c + "_1";
                break;
            case TSpecialBlock.Bomb:
            case TSpecialBlock.XBomb:
            case TSpecialBlock.FlyBomb:
            case TSpecialBlock.ColorBubble:
            case TSpecialBlock.Key:
                name = special.ToString() + c;
                break;
            case TSpecialBlock.TimeBomb:
                name = "Timebomb" + c;
                break;
            case TSpecialBlock.Nut:
                name = "Item" + (nutIndex == 2 ? 9 : 8);
                break;
            case TSpecialBlock.Syrup:
                name = "Syrup" + Mathf.Max(1, specialHitCount);
                break;
            default:
                name = GameUitil.GetSpecialImgStr(special);
                break;
        }
        m_blockSprite.spriteName = name;
        m_shadowSprite.spriteName = name;
        m_addColorSprite.spriteName = name;
        m_eye.gameObject.SetActive(special == TSpecialBlock.Virus || special == TSpecialBlock.FissionVirus || special == TSpecialBlock.SuperVirus);
        m_frontImg.gameObject.SetActive(special == TSpecialBlock.ColorBubble);
        m_hp.gameObject.SetActive(special == TSpecialBlock.TimeBomb && DisplayHp);
        m_hp.text = TimeBombCountDown.ToString();
    }

    public override void SetEatEffect(string effectName, string audioName = null, string animName = null)
    {
        EatEffectName = effectName ?? string.Empty;
        EatAudio = audioName;
        EatAnimationName = animName;
    }

    public override void EnableAndPlayAnim(string animName)
    {
        if (string.IsNullOrEmpty(animName))
        {
            return;
        }
        m_animation.enabled = true;
        m_animation.Play(animName);
    }

    public override void StopAnim()
    {
        m_animation.Stop();
    }

    public override void SetDepth(int depth)
    {
        m_blockSprite.depth = depth;
        m_eye.depth = depth + 1;
        m_frontImg.depth = depth + 5;
        m_hp.depth = depth + 6;
    }

    public void ResetDepth()
    {
        SetDepth(3);
    }

    public override void SetVisible(bool val)
    {
        m_blockTransform.gameObject.SetActive(val);
    }

    public override void SetTransPos(Vector3 pos)
    {
        m_blockTransform.localPosition = pos;
    }

    public override void SetTransScale(Vector3 scale)
    {
        m_blockTransform.localScale = scale;
    }

    public override void SetTransRotations(Vector3 rotation)
    {
        m_blockTransform.localEulerAngles = rotation;
    }

    public override void ResetMove()
    {
        x_move = 0;
        y_move = 0;
        m_impactMove = Vector2.zero;
        m_blockTransform.localScale = Vector3.one;
    }

    public override void Reset()
    {
        base.Reset();
        HasBeenCollected = false;
        EatEffectName = string.Empty;
        EatAudio = null;
        EatAnimationName = null;
        EatProgressAdded = false;
        DisplayHp = true;
        m_dropDownStartTime = 0f;
        m_winkstartTime = 0f;
        m_invisibleBeforeY = -1;
        m_impactMove = Vector2.zero;
        m_impactStartTime = -1f;
        m_blockTransform.gameObject.SetActive(true);
        m_blockTransform.localScale = Vector3.one;
        m_blockSprite.alpha = 1f;
        m_addColorSprite.gameObject.SetActive(false);
        ResetDepth();
        m_animation.Stop();
        m_animation.enabled = false;
    }

    // Pushes the block aside by impact (pixels) for a moment, starting after delay.
    public void AddImpact(Vector2 impact, float delay)
    {
        m_impact = impact;
        m_impactStartTime = Timer.GetGameTimeSinceStartUp() + delay;
    }

    public void Wink()
    {
        if (m_eyeAnim != null)
        {
            m_eyeAnim.ResetToBeginningPos();
        }
        m_winkstartTime = 0f;
    }

    public void Update()
    {
        if (m_hp.gameObject.activeSelf != (special == TSpecialBlock.TimeBomb && DisplayHp))
        {
            m_hp.gameObject.SetActive(special == TSpecialBlock.TimeBomb && DisplayHp);
        }
    }

    public void FixedUpdate()
    {
        if (m_impactStartTime < 0f)
        {
            return;
        }
        float t = Timer.GetGameTimeSinceStartUp() - m_impactStartTime;
        if (t < 0f)
        {
            return;
        }
        if (t >= ImpactDuration)
        {
            m_impactMove = Vector2.zero;
            m_impactStartTime = -1f;
            return;
        }
        m_impactMove = m_impact * Mathf.Sin(Mathf.PI * t / ImpactDuration);
    }

    // Keeps the countdown of a time bomb on its sprite.
    public void RefreshTimeBombSpriteClip()
    {
        string countDown = TimeBombCountDown.ToString();
        if (m_hp.text != countDown)
        {
            m_hp.text = countDown;
        }
    }
}
