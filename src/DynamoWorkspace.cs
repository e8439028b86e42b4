/*
 * Wraps one Dynamo home workspace opened from a script file so that an outside caller can drive
 * it. Load opens the file through the shared DynamoModel, tags its select nodes with the script id
 * and records the file's write time. The setters look up a node by GUID, cast it to the expected
 * input type and return whether that worked. Calculate runs the graph and yields bake nodes with
 * new data, whose geometry GetOutputGeometry gathers. Equals tells whether a script on disk still
 * matches what was loaded, and the remaining methods describe the exposed inputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using CoreNodeModels.Input;
using Dynamo;
using Dynamo.Graph.Annotations;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Workspaces;
using Dynamo.Models;
using Dynamo.Nodes;
using DynamoIPC.Core;
using DynamoIPC.Core.Interfaces;
using DynamoIPC.Core.Messages;
using DynamoUtilities;
using ProtoCore.Utils;

namespace DynamoIPC {
    public class DynamoWorkspace {
        public HomeWorkspaceModel WorkspaceModel { get; private set; }
        public DateTime Timestamp { get; private set; }
        public Guid Id { get; private set; }

        internal DynamoWorkspace(Guid id, HomeWorkspaceModel workspaceModel) {
            WorkspaceModel = workspaceModel;
            Id = id;
            // Every wrapped workspace is switched to automatic runs, whatever run type the file
            // was saved with.
            WorkspaceModel.RunSettings.RunType = RunType.Automatic;
        }

        public static DynamoWorkspace Load(ScriptInfo script) {
            DynamoModel dynamoModel = DynamoModelManager.Instance.DynamoModel;
            dynamoModel.OpenFileFromPath(script.FilePath, true);
            // The workspace is read back from CurrentWorkspace, so this relies on the open call
            // above having made the file current.
            HomeWorkspaceModel workspaceModel = dynamoModel.CurrentWorkspace as HomeWorkspaceModel;
            // Each SelectNode gets the script's id as its SessionId, the same id this wrapper
            // keeps as Id.
            foreach (SelectNode selectNode in workspaceModel.Nodes.OfType<SelectNode>()) {
                selectNode.SessionId = script.Id;
            }

            // Timestamp holds the file's write time at load, and Equals compares the file against
            // it later to spot an edited script.
            return new DynamoWorkspace(script.Id, workspaceModel) {
                Timestamp = File.GetLastWriteTime(script.FilePath)
            };
        }

        public IEnumerable<NodeModel> Calculate() {
            WorkspaceModel.Run();
            // Only BakeNodes are returned, and the Where is lazy, so HasNewData is checked when
            // the caller enumerates the result, after Run has finished.
            return WorkspaceModel.Nodes.OfType<BakeNode>().Where(x => x.HasNewData());

        }

        public bool SetDoubleInput(Guid nodeId, double value) {
            // Takes the first node with this GUID; if it is another node type, the as-cast gives
            // null and the method returns false, the same result as a missing node.
            DoubleInput input = this.WorkspaceModel.Nodes
                .Where(x => x.GUID == nodeId)
                .FirstOrDefault() as DoubleInput;
            if (input != null) {
                // The node reads a decimal point, whatever the host's culture.
                input.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                return true;
            }

            return false;
        }

        public bool SetSelectionInput(Guid nodeId, List<GeometryInfo> geometry) {
            SelectNode input = this.WorkspaceModel.Nodes
                .Where(x => x.GUID == nodeId)
                .FirstOrDefault() as SelectNode;
            if (input != null) {
                // Same lookup as SetModifiedGeometry, but this calls SetInputs instead of
                // SetUpdated.
                input.SetInputs(geometry);
                return true;
            }

            return false;
        }

        public bool SetBasicInteractiveInput<T>(Guid nodeId, T value) {
            BasicInteractive<T> input = this.WorkspaceModel.Nodes
                .Where(x => x.GUID == nodeId)
                .FirstOrDefault() as BasicInteractive<T>;
            if (input != null) {
                input.Value = value;
                return true;
            }

            return false;
        }

        public bool SetSliderInput<T>(Guid nodeId, T value, T min, T max, T step) where T : IComparable<T> {
            SliderBase<T> input = this.WorkspaceModel.Nodes
                .Where(x => x.GUID == nodeId)
                .FirstOrDefault() as SliderBase<T>;
            if (input != null) {
                // Value is assigned before Min, Max and Step, and none of them is checked against
                // the others here.
                input.Value = value;
                input.Min = min;
                input.Max = max;
                input.Step = step;
                return true;
            }

            return false;
        }

        public bool SetModifiedGeometry(Guid nodeId, List<GeometryInfo> geometry) {
            SelectNode input = this.WorkspaceModel.Nodes
                .Where(x => x.GUID == nodeId)
                .FirstOrDefault() as SelectNode;
            if (input != null) {
                input.SetUpdated(geometry);
                return true;
            }

            return false;
        }

        public List<DesignScriptEntity> GetOutputGeometry(Guid nodeId) {
            BakeNode bakeNode = this.WorkspaceModel.Nodes
                .Where(x => x.GUID == nodeId)
                .FirstOrDefault() as BakeNode;
            if (bakeNode != null) {
                List<DesignScriptEntity> geometry = new List<DesignScriptEntity>();
                // CollectGeometry fills the list through the ref argument from the node's cached
                // value; null entries are dropped before returning.
                bakeNode.CachedValue.CollectGeometry(ref geometry);
                return geometry.Where(g => g != null).ToList();
            }

            // A missing or non-bake node gives null, not an empty list.
            return null;
        }

        /// <summary>
        /// An overload taking ScriptInfo, not an override of object.Equals. A workspace with no
        /// file name never matches.
        /// </summary>
        public bool Equals(ScriptInfo info) {
            if (string.IsNullOrEmpty(WorkspaceModel.FileName)) {
                return false;
            }

            FileInfo a = new FileInfo(WorkspaceModel.FileName);
            FileInfo b = new FileInfo(info.FilePath);
            // FileInfo.FullName resolves relative and absolute forms of a path to the same text,
            // and the string comparison is case-sensitive. If the file is saved again after
            // loading, its LastWriteTime no longer equals Timestamp, so the result is false.
            return (a.FullName == b.FullName) && (a.LastWriteTime == this.Timestamp);
        }

        public List<NodeModel> GetInputNodes() {
            List<NodeModel> inputNodes = new List<NodeModel>();
            foreach (NodeModel node in this.WorkspaceModel.Nodes) {
                // A node must be both an input node and set as input, and must also be one of the
                // seven types listed below.
                if (node.IsInputNode && node.IsSetAsInput) {
                    if (node is SelectNode
                        || node is StringInput
                        || node is DoubleInput
                        || node is BoolSelector
                        || node is IntegerSlider64Bit
                        || node is DoubleSlider
                        || node is FileSystemBrowser) {
                        inputNodes.Add(node);
                    }
                }
            }

            return inputNodes;
        }

        public ExtraWorkspaceViewInfo GetExtraWorkspaceInfo() {
            ExtraWorkspaceViewInfo info = null;
            string fileJson;

            // Try to read the workspace file as JSON, fallback to generated workspace
            if (PathHelper.isValidJson(this.WorkspaceModel.FileName, out fileJson, out _)) {
                info = Dynamo.ViewModels.WorkspaceViewModel.ExtraWorkspaceViewInfoFromJson(
                    fileJson);
                // Only NodeViews are narrowed to nodes set as input; annotations read from the
                // file are kept as they are.
                info.NodeViews = info.NodeViews.Where(
                    n => n.IsSetAsInput);
            }
            else {
                // Rebuild from workspace
                List<ExtraNodeViewInfo> nodeViews = new List<ExtraNodeViewInfo>();

                foreach (var node in this.WorkspaceModel.Nodes) {
                    // The rebuilt list keeps only input nodes, but every annotation in the
                    // workspace is added below.
                    if (node.IsSetAsInput && node.IsInputNode) {
                        var nodeInfo = new ExtraNodeViewInfo();
                        nodeInfo.Id = node.GUID.ToString();
                        nodeInfo.Name = node.Name;
                        nodeInfo.X = node.X;
                        nodeInfo.Y = node.Y;
                        nodeInfo.IsSetAsInput = node.IsSetAsInput;
                        nodeViews.Add(nodeInfo);
                    }
                }

                List<ExtraAnnotationViewInfo> annotations = new List<ExtraAnnotationViewInfo>();
                foreach (var annotationModel in this.WorkspaceModel.Annotations) {
                    var annotation = new ExtraAnnotationViewInfo() {
                        Title = annotationModel.Text,
                        Nodes = annotationModel.Nodes.Select(node => node.GUID.ToString()),
                        Left = annotationModel.X,
                        Top = annotationModel.Y,
                    };
                    annotations.Add(annotation);
                }

                info = new ExtraWorkspaceViewInfo() { NodeViews = nodeViews, Annotations = annotations };
            }

            return info;
        }

        public Dictionary<Guid, SelectionFilter> GetSelectNodeFilters() {
            // Keys are node GUIDs; a repeated GUID would make ToDictionary throw.
            return this.WorkspaceModel.Nodes
                .Where(n => n is ISelectNode && n.IsSetAsInput)
                .ToDictionary(n => n.GUID, n => (n as ISelectNode).SelectionFilter );
        }

        public Dictionary<Guid, FileSystemBrowserType> GetFileSystemBrowserNodes() {
            var nodes = this.WorkspaceModel.Nodes
               .Where(n => n is FileSystemBrowser && n.IsSetAsInput);
            Dictionary<Guid, FileSystemBrowserType> browserDictionary = new Dictionary<Guid, FileSystemBrowserType>();
            foreach (NodeModel n in nodes) {
                // FileSystemBrowser nodes that are neither Filename nor Directory are left out of
                // the result.
                if (n is Filename) {
                    browserDictionary.Add(n.GUID, FileSystemBrowserType.File);
                }
                else if (n is CoreNodeModels.Input.Directory) {
                    browserDictionary.Add(n.GUID, FileSystemBrowserType.Directory);
                }
            }
            return browserDictionary;
        }
    }
}
