using Dynamo.Models;

namespace DynamoIPC {
    public class DynamoModelManager {
        public static DynamoModelManager Instance { get; } = new DynamoModelManager();
        public DynamoModel DynamoModel { get; } = new DynamoModel();
    }
}
