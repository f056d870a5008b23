/*
 * Stores a float in i, either rounded half to even (2.5 gives 2) or truncated.
 */
using System;

public class Result
{
	public int i;

	public Result (float value, bool round)
	{
		i = round ? (int)Math.Round(value) : (int)value;
	}
}
