/*
 * Shows a loading label whose alpha pulses continuously, scaled by the alpha of the color given at
 * initialization.
 */
namespace QuareVia
{
	using UnityEngine;
	using UnityEngine.UI;

	// Loading model
	public class LoadingModel : MonoBehaviour
	{
		// UI
		[SerializeField]
		[Header("UI")]
		private Text m_loadingText = null;

		// Local
		private Color m_color;

		public void Initialize(string loading, Color color)
		{
			m_color = color;
			m_loadingText.text = loading;
			m_loadingText.color = m_color;
		}

		// Private
		private void Update()
		{
			// PingPong cycles 0 to 1 to 0 every two seconds. With a color alpha of 0.8 at half a
			// second, the text alpha is 0.4.
			m_loadingText.color = new Color(m_color.r, m_color.g, m_color.b, m_color.a * Mathf.PingPong(Time.time, 1f));
		}
	}
}
