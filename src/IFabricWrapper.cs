/// <summary>
/// Contract for recording custom exceptions, forcing a crash and logging text.
/// </summary>
public interface IFabricWrapper
{
  void RecordCustomException(string name, string reason, string stackTraceString);
  void Crash();
  void Log(string content);
}
