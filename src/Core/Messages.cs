using System;
using Autodesk.DesignScript.Geometry;

namespace DynamoIPC.Core.Messages {
    public class ScriptInfo {
        public Guid Id { get; set; }
        public string FilePath { get; set; }
    }

    public class GeometryInfo {
        public Guid SessionId { get; set; }
        public Guid Id { get; set; }
        public DesignScriptEntity Geometry { get; set; }
    }
}
