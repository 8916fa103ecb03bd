/*
 * Describes a named overlay that can be shown and hidden.
 */
using UnityEngine;

namespace QuareVia {
public interface OverlayInterface {
  string name { get; }
  void Show();
  void Hide();
}
}
