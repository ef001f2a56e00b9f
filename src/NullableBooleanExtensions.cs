/// <summary>
/// Combines nullable booleans with AND, where a null operand is ignored and the other one decides
/// the result.
/// </summary>
public static class NullableBooleanExtensions {

  public static bool? And(this bool? thisValue, bool? otherValue) {
    if (thisValue == null) {
      // With both null the result stays null; null And false gives false.
      return otherValue;
    }
    if (otherValue == null) {
      return thisValue;
    }
    return thisValue.Value && otherValue.Value;
  }
}
