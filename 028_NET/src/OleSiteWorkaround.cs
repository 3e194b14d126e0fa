/*
 * Reads the non-public oleSite field of AxHost by reflection, suppresses finalization of the
 * object it holds, then disposes the host; when the field isn't found, only Dispose runs.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace WELTETIX.Misc.ActiveX {
    public class OleSiteWorkaround {

        public static void DisposeSuppressFinalize(AxHost h) {
            FieldInfo f = null;

            f = typeof(AxHost).GetField("oleSite", BindingFlags.NonPublic | BindingFlags.Instance);

            if (f != null) {
                object obj = f.GetValue(h);
                GC.SuppressFinalize(obj);
            }

            h.Dispose();
        }
    }
}
