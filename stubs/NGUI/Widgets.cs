// Stand-in for NGUI's widgets (UIRect, UIWidget, sprites, labels, textures, panels, atlases): they hold their values and draw nothing.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	public Color color = Color.white;
	public int depth;
	public int width = 100;
	public int height = 100;
	public Pivot pivot = Pivot.Center;
	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;

	public override float alpha
	{
		get { return color.a; }
		set { color.a = Mathf.Clamp01(value); }
	}

	public bool isVisible
	{
		get { return enabled && gameObject.activeInHierarchy && color.a > 0.001f; }
	}

	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
	}
}

public abstract class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled }

	public enum Flip { Nothing, Horizontally, Vertically, Both }

	public Type type = Type.Simple;
	public Flip flip = Flip.Nothing;
	float m_fillAmount = 1f;

	public float fillAmount
	{
		get { return m_fillAmount; }
		set { m_fillAmount = Mathf.Clamp01(value); }
	}
}

public class UISprite : UIBasicSprite
{
	public string spriteName;
	public UIAtlas atlas;
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mainTexture != null)
		{
			width = mainTexture.width;
			height = mainTexture.height;
		}
	}
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline, Outline8 }

	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	public enum Alignment { Automatic, Left, Center, Right, Justified }

	string m_text = "";

	public int fontSize = 16;
	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;
	public Vector2 effectDistance = Vector2.one;
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public int spacingX;
	public int spacingY;
	public Alignment alignment = Alignment.Automatic;
	public Overflow overflowMethod = Overflow.ShrinkContent;

	public string text
	{
		get { return m_text; }
		set { m_text = value ?? ""; }
	}
}

public class UIPanel : UIRect
{
	float m_alpha = 1f;

	public int depth;
	public bool widgetsAreStatic;
	public Vector2 clipOffset;
	// Clip region as centre x, y and size z, w; a zero size means the panel does not clip.
	public Vector4 baseClipRegion;

	public override float alpha
	{
		get { return m_alpha; }
		set { m_alpha = Mathf.Clamp01(value); }
	}

	public Vector2 GetViewSize()
	{
		if (baseClipRegion.z > 0f && baseClipRegion.w > 0f)
		{
			return new Vector2(baseClipRegion.z, baseClipRegion.w);
		}
		return new Vector2(Screen.width, Screen.height);
	}
}

// An atlas holds no art here; its material is a blank placeholder.
public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial = new Material((Shader)null);
	public UIAtlas replacement;
}
