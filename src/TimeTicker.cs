/*
 * Blinks this object's renderer on a two-second cycle while ticking is on: hidden for the first
 * second, shown for the second.
 */
using UnityEngine;

public class TimeTicker : MonoBehaviour
{
    public bool m_ShowTicking = true;

	public void Update()
    {
        if (m_ShowTicking)
        {
            // Show the ticker after modulus 2 != 0
            if (0 == (int)(Time.time % 2))
            {
                // At time 4.7, 4.7 % 2 gives 0.7, which truncates to 0, so the renderer is hidden.
                gameObject.GetComponent<Renderer>().enabled = false;
            } 
            else
            {
                gameObject.GetComponent<Renderer>().enabled = true;
            }
        }
	}
}
