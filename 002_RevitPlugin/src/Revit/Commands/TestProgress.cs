/*
 * Opens a WaitWindow modally on its own background STA thread, as WPF windows require, so the
 * caller returns at once; any exception there is dropped.
 */
using System;
using System.Threading;
using RevitPlugin.UI.View;

namespace RevitPlugin.Revit.Commands {
  class TestProgress {
    public static void Test() {
      Thread thread = new Thread(DoWork);
      thread.SetApartmentState(ApartmentState.STA);
      thread.IsBackground = true;
      thread.Start();
    }

    private static void DoWork() {
      try {
        WaitWindow window = new WaitWindow();
        window.ShowDialog();
      }
      catch (Exception) {
        // ignored
      }
    }
  }
}
