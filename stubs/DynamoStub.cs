// Stands in for Dynamo, which no registry serves: only the members that the project calls, with no
// ports, engine language or automatic runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dynamo.Graph.Annotations;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Workspaces;
using Dynamo.ViewModels;
using ProtoCore.Mirror;

namespace Autodesk.DesignScript.Geometry {
    public class DesignScriptEntity { }
}

namespace ProtoCore.Mirror {
    public class MirrorData {
        public MirrorData(object data) {
            Data = data;
        }

        public object Data { get; }
        public bool IsCollection => Data is IEnumerable && !(Data is string);

        public IEnumerable<MirrorData> GetElements() {
            return ((IEnumerable)Data).Cast<object>().Select(element => new MirrorData(element));
        }
    }
}

namespace Dynamo.Graph.Nodes {
    public class NodeModel {
        internal List<NodeModel> Inputs = new List<NodeModel>();
        internal bool IsModified = true;

        public Guid GUID { get; internal set; }
        public string Name { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsSetAsInput { get; set; }
        public bool IsInputNode => Inputs.Count == 0;
        public MirrorData CachedValue { get; internal set; }

        protected void MarkModified() {
            IsModified = true;
        }

        public virtual object Evaluate() {
            return Inputs.Count > 0 ? Inputs[0].CachedValue.Data : null;
        }
    }
}

namespace Dynamo.Graph.Annotations {
    public class AnnotationModel {
        public string Text { get; set; }
        public IEnumerable<NodeModel> Nodes { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace Dynamo.Graph.Workspaces {
    public enum RunType {
        Manual,
        Automatic
    }

    public class RunSettings {
        public RunType RunType { get; set; }
    }

    public class HomeWorkspaceModel {
        public string FileName { get; internal set; }
        public List<NodeModel> Nodes { get; } = new List<NodeModel>();
        public List<AnnotationModel> Annotations { get; } = new List<AnnotationModel>();
        public RunSettings RunSettings { get; } = new RunSettings();

        // Upstream first, computes each node modified since the last run or with an input computed.
        public void Run() {
            Dictionary<NodeModel, bool> computed = new Dictionary<NodeModel, bool>();
            foreach (NodeModel node in Nodes) {
                Compute(node, computed);
            }
        }

        private static bool Compute(NodeModel node, Dictionary<NodeModel, bool> computed) {
            if (!computed.ContainsKey(node)) {
                bool isComputed = node.IsModified;
                foreach (NodeModel input in node.Inputs) {
                    isComputed |= Compute(input, computed);
                }

                if (isComputed) {
                    node.CachedValue = new MirrorData(node.Evaluate());
                    node.IsModified = false;
                }

                computed[node] = isComputed;
            }

            return computed[node];
        }
    }

    public class ExtraWorkspaceViewInfo {
        public IEnumerable<ExtraNodeViewInfo> NodeViews { get; set; }
        public IEnumerable<ExtraAnnotationViewInfo> Annotations { get; set; }
    }

    public class ExtraNodeViewInfo {
        public string Id { get; set; }
        public string Name { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsSetAsInput { get; set; }
    }

    public class ExtraAnnotationViewInfo {
        public string Title { get; set; }
        public IEnumerable<string> Nodes { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
    }
}

namespace Dynamo.Models {
    public class DynamoModel {
        public HomeWorkspaceModel CurrentWorkspace { get; private set; }

        // Every workspace opens on RunType.Manual, as the stand-in never runs by itself.
        public void OpenFileFromPath(string path, bool forceManualExecutionMode) {
            string json = File.ReadAllText(path);
            JsonNode root = JsonNode.Parse(json);
            HomeWorkspaceModel workspace = new HomeWorkspaceModel { FileName = path };
            foreach (JsonNode element in root["Nodes"].AsArray()) {
                string typeName = ((string)element["ConcreteType"]).Split(',')[0];
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null);
                NodeModel node = (NodeModel)element.Deserialize(type);
                node.GUID = Guid.Parse((string)element["Id"]);
                workspace.Nodes.Add(node);
            }

            NodeModel Find(string id) {
                return workspace.Nodes.First(n => n.GUID == Guid.Parse(id));
            }

            foreach (JsonNode connector in root["Connectors"].AsArray()) {
                Find((string)connector["End"]).Inputs.Add(Find((string)connector["Start"]));
            }

            ExtraWorkspaceViewInfo view = WorkspaceViewModel.ExtraWorkspaceViewInfoFromJson(json);
            foreach (ExtraNodeViewInfo nodeView in view.NodeViews) {
                NodeModel node = Find(nodeView.Id);
                node.Name = nodeView.Name;
                node.X = nodeView.X;
                node.Y = nodeView.Y;
                node.IsSetAsInput = nodeView.IsSetAsInput;
            }

            foreach (ExtraAnnotationViewInfo annotation in view.Annotations) {
                workspace.Annotations.Add(new AnnotationModel {
                    Text = annotation.Title,
                    Nodes = annotation.Nodes.Select(Find).ToList(),
                    X = annotation.Left,
                    Y = annotation.Top
                });
            }

            CurrentWorkspace = workspace;
        }
    }
}

namespace Dynamo.ViewModels {
    public class WorkspaceViewModel {
        public static ExtraWorkspaceViewInfo ExtraWorkspaceViewInfoFromJson(string json) {
            return JsonNode.Parse(json)["View"].Deserialize<ExtraWorkspaceViewInfo>();
        }
    }
}

namespace DynamoUtilities {
    public static class PathHelper {
        public static bool isValidJson(string path, out string fileContents, out Exception exception) {
            fileContents = null;
            exception = null;
            try {
                fileContents = File.ReadAllText(path);
                JsonNode.Parse(fileContents);
                return true;
            }
            catch (Exception e) {
                exception = e;
                return false;
            }
        }
    }
}

namespace CoreNodeModels.Input {
    public class BasicInteractive<T> : NodeModel {
        private T value;

        [JsonPropertyName("InputValue")]
        public T Value {
            get { return value; }
            set {
                this.value = value;
                MarkModified();
            }
        }

        public override object Evaluate() {
            return Value;
        }
    }

    public class SliderBase<T> : BasicInteractive<T> {
        public T Min { get; set; }
        public T Max { get; set; }
        public T Step { get; set; }
    }

    public class DoubleInput : BasicInteractive<string> {
        public override object Evaluate() {
            return double.Parse(Value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class StringInput : BasicInteractive<string> { }
    public class BoolSelector : BasicInteractive<bool> { }
    public class IntegerSlider64Bit : SliderBase<long> { }
    public class DoubleSlider : SliderBase<double> { }
    public class FileSystemBrowser : BasicInteractive<string> { }
    public class Filename : FileSystemBrowser { }
    public class Directory : FileSystemBrowser { }
}
