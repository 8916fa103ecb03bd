/*
 * Shows or hides an editor-only label and formats its text for reading. SetLabel splits
 * run-together words by putting a space before each capital or digit that follows something other
 * than a space, capital or digit.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon {
	public class EditorView : MonoBehaviour {
        [SerializeField] Text                   m_label;

        string                                  m_text;

        public void Show (bool show)
        {
            gameObject.SetActive (show);
        }

        public void SetLabel (string text)
        {
            // Unchanged text, or a missing Text component, leaves the label untouched.
            if (m_label == null || m_text == text) {
                return;
            }

            // Null or empty text clears the label only once, when something was shown before.
            if (string.IsNullOrEmpty (text)) {
                if (m_text != null) {
                    m_text = null;
                    m_label.text = string.Empty;
                    m_label.SetAllDirty ();
                }
            } else {
                m_text = text;
                int length = m_text.Length;
                StringBuilder sb = new StringBuilder (length * 2);
                sb.Append (m_text [0]);
                // Example: "DarkCave2" becomes "Dark Cave 2", while "ABC" and "Level 10" stay as
                // they are.
                for (int ii = 1; ii < length; ii++) {
                    char c = m_text [ii];
                    if (c >= 'A' && c <= 'Z') {
                        char p = m_text [ii - 1];
                        if (p != ' ' && (p < 'A' || p > 'Z') && (p < '0' || p > '9')) {
                            sb.Append (' ');
                        }
                    } else if (c >= '0' && c <= '9') {
                        char p = m_text [ii - 1];
                        if (p != ' ' && (p < 'A' || p > 'Z') && (p < '0' || p > '9')) {
                            sb.Append (' ');
                        }
                    }
                    sb.Append (c);
                }
                m_label.text = sb.ToString ();
                m_label.SetAllDirty ();
            }
        }
	}
}
