/*
 * When _FPS.m_NeedToPrioritize is set, non-high-priority objects remove themselves at Awake, via
 * BasicEffect.Destroy when present.
 */
using UnityEngine;

public class BasicEffectPriority : MonoBehaviour
{
	public bool m_HighPriority = false;
	public void Awake()
	{
		if (_FPS.m_NeedToPrioritize && !m_HighPriority )
		{
			BasicEffect component = GetComponent<BasicEffect>();
			if( null != component )
			{
				component.Destroy();
			}else
			{
				Destroy(gameObject);
			}	
		}
	}
  }
