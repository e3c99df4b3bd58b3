/*
 * Declares an empty window contract that adds nothing to its base.
 */
using UI.Core;
using UniRx;
using UniRx.Async;

namespace UI.Windows
{
  public class CDummyWindow :
    WindowContract<CDummyWindow, Unit, int>
      {
      }
}
