/*
 * A plain list of RCLayout objects with no added behavior.
 */
using System.Collections.Generic;

namespace SlingshotWPF.Code.Layout {
    public class RCLayoutList : List<RCLayout> {
        public RCLayoutList() {
        }
    }
}
