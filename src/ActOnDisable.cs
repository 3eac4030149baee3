using UnityEngine;

/// <summary>
/// Base for components that act when disabled: OnDisable calls OnDisableAction.
/// </summary>
public class ActOnDisable : MonoBehaviour
{
	public virtual void Awake()
	{
	}

	public virtual void OnEnable()
	{
	}

	public virtual void OnDisable()
	{
		OnDisableAction();
	}

	protected virtual void OnDisableAction()
	{
	}
}
