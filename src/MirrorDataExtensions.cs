using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using ProtoCore.Mirror;

namespace ProtoCore.Utils {
    public static class MirrorDataExtensions {
        // Adds null for each element that is not geometry.
        public static void CollectGeometry(this MirrorData data, ref List<DesignScriptEntity> geometry) {
            if (data.IsCollection) {
                foreach (MirrorData element in data.GetElements()) {
                    element.CollectGeometry(ref geometry);
                }
            }
            else {
                geometry.Add(data.Data as DesignScriptEntity);
            }
        }
    }
}
