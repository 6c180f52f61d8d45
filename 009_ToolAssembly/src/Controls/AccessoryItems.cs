/*
 * Declares two parameterless change-notification delegates, two drag-mode enums (Boundary or
 * Level), and enums that list the operator choices for logic, arithmetic, statistic and
 * trigonometric items. None of these types carries behavior of its own.
 */
namespace ToolAssembly.Controls 
{
	public delegate void ThresholdPropertyChangedHandler();
	public delegate void CyclePropertyChangedHandler();

	internal enum CycleGraphDragType 
	{
		Boundary,
		Level
	}

	public enum ThresholdGraphDragType 
	{
		Boundary,
		Level
	}
}

namespace ToolAssembly 
{
	public enum LogicGateOperator 
	{
		AND,
		OR,
		XOR,
		NAND,
		NOR,
		XNOR,
		IDENTITY,
		NOT
	}

	public enum ArithmeticOperation 
	{
		Add,
		Subtract,
		Multiply,
		Divide,
		Exponent,
		Root,
		Logarithm
	}

	public enum StatisticOperation 
	{
		Minimum,
		Maximum,
		Average
	}

	public enum TrigOperation 
	{
		Sine,
		Cosine,
		Tangent,
		ArcSine,
		ArcCosine,
		ArcTangent
	}
}
