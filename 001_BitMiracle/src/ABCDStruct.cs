/// <summary>
/// Holds four public, mutable 32-bit unsigned words named A through D.
/// </summary>
internal struct ABCDStruct 
{
  public uint A;
  public uint B;
  public uint C;
  public uint D;
}
