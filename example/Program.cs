using System;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using CoreNodeModels.Input;
using Dynamo.Graph.Nodes;
using Dynamo.Nodes;
using DynamoIPC;
using DynamoIPC.Core.Messages;

ScriptInfo script = new ScriptInfo { Id = Guid.NewGuid(), FilePath = args[0] };
DynamoWorkspace workspace = DynamoWorkspace.Load(script);
foreach (NodeModel node in workspace.GetInputNodes()) {
    Console.WriteLine($"input {node.Name}: {node.GetType().Name}");
    if (node is DoubleInput) {
        workspace.SetDoubleInput(node.GUID, double.Parse(args[1]));
    }
    else if (node is SelectNode) {
        workspace.SetSelectionInput(node.GUID, Enumerable.Range(0, 2).Select(i => new GeometryInfo {
            SessionId = script.Id, Id = Guid.NewGuid(), Geometry = new DesignScriptEntity()
        }).ToList());
    }
}

foreach (NodeModel bakeNode in workspace.Calculate()) {
    Console.WriteLine($"{bakeNode.Name}: {workspace.GetOutputGeometry(bakeNode.GUID).Count} geometry");
}
