/// <summary>
/// Implements IFabricWrapper with methods that do nothing, so every call is ignored.
/// </summary>
public class FabricFakeWrapper : IFabricWrapper {
    
    public FabricFakeWrapper() {
    }

    public void RecordCustomException(string name, string description, string message) {
    }
    
    public void Crash() {

    }

    public void Log( string content ) {
    }
}
