using System;
using System.Collections.Generic;
using System.Linq;
using Dynamo.Graph.Nodes;
using DynamoIPC.Core;
using DynamoIPC.Core.Interfaces;
using DynamoIPC.Core.Messages;

namespace Dynamo.Nodes {
    public class SelectNode : NodeModel, ISelectNode {
        private List<GeometryInfo> selection = new List<GeometryInfo>();

        public Guid SessionId { get; set; }
        public SelectionFilter SelectionFilter { get; set; }

        public void SetInputs(List<GeometryInfo> geometry) {
            selection = geometry.Where(g => g.SessionId == SessionId).ToList();
            MarkModified();
        }

        public void SetUpdated(List<GeometryInfo> geometry) {
            selection = selection
                .Select(s => geometry.LastOrDefault(g => g.Id == s.Id && g.SessionId == SessionId) ?? s)
                .ToList();
            MarkModified();
        }

        public override object Evaluate() {
            return selection.Select(g => g.Geometry).ToList();
        }
    }

    public class BakeNode : NodeModel {
        private bool hasNewData;

        public override object Evaluate() {
            hasNewData = true;
            return base.Evaluate();
        }

        // True once for each value that a run computes.
        public bool HasNewData() {
            bool result = hasNewData;
            hasNewData = false;
            return result;
        }
    }
}
