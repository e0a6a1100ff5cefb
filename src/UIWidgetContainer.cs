using UnityEngine;

/// <summary>
/// Rectangular widget container. Does not render anything but serves as a great way to organize widgets.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Widget Container")]
public class UIWidgetContainer : MonoBehaviour { }
