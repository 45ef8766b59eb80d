// Stand-in for I2 Localization's Localize component: shows its term's translation (the term
// itself here) in the UILabel on its object.
using UnityEngine;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		[SerializeField] string m_term = "";

		public string Term
		{
			get { return m_term; }
			set { SetTerm(value); }
		}

		public void SetTerm(string term)
		{
			m_term = term;
			OnLocalize();
		}

		public void OnLocalize()
		{
			var label = GetComponent<UILabel>();
			if (label && !string.IsNullOrEmpty(m_term))
				label.text = LocalizationManager.GetTermTranslation(m_term);
		}

		void OnEnable()
		{
			LocalizationManager.OnLocalizeEvent += OnLocalize;
			OnLocalize();
		}

		void OnDisable()
		{
			LocalizationManager.OnLocalizeEvent -= OnLocalize;
		}
	}
}
