/// <summary>
/// Holds one static calculation type, which starts as None, its only value.
/// </summary>
public class CalculationManager
{
	public enum CalculationTypes { None }

	public static CalculationTypes currentCalculationType;
}
