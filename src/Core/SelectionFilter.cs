namespace DynamoIPC.Core {
    public enum SelectionFilter {
        Any,
        Point,
        Curve,
        Surface,
        Solid,
        Mesh
    }

    public enum FileSystemBrowserType {
        File,
        Directory
    }
}

namespace DynamoIPC.Core.Interfaces {
    public interface ISelectNode {
        SelectionFilter SelectionFilter { get; }
    }
}
