/*
 * Holds what is needed to build one dynamic method body: locals, exception clauses, maximum stack,
 * a writer for the code and an optional source method. A flags field backs the boolean properties.
 * Each property tests, sets or clears one jwevg value, so changing one leaves the other bits
 * alone.
 */
using System.Reflection;
using System.Reflection.Emit;

internal sealed class DynamicMethodBody : jwewb
{
	public jwevg flags;

	public jwevx[] locals;

	public jwevz[] exceptionClauses;

	public int maxStack;

	public long token;

	public object userData;

	public object extraData;

	public string description;

	public bool hasSourceMethod;

	public bool isPrepared;

	public string signature;

	internal jwevk bodyWriter;

	internal MethodBase sourceMethod;

	public bool UseFatExceptionHeader
	{
		get
		{
			// The getter is true only when every bit of the flag value is set.
			return (flags & jwevg.epkzd) == jwevg.epkzd;
		}
		set
		{
			if (value)
			{
				flags |= jwevg.epkzd;
				return;
			}
			flags &= ~jwevg.epkzd;
		}
	}

	public bool InitLocals
	{
		get
		{
			return (flags & jwevg.epkze) == jwevg.epkze;
		}
		set
		{
			if (value)
			{
				flags |= jwevg.epkze;
				return;
			}
			flags &= ~jwevg.epkze;
		}
	}

	public bool IsStatic
	{
		get
		{
			return (flags & jwevg.epkzc) == jwevg.epkzc;
		}
		set
		{
			if (value)
			{
				flags |= jwevg.epkzc;
				return;
			}
			flags &= ~jwevg.epkzc;
		}
	}

	public bool OptionBit8
	{
		get
		{
			return (flags & jwevg.epkzg) == jwevg.epkzg;
		}
		set
		{
			if (value)
			{
				flags |= jwevg.epkzg;
				return;
			}
			flags &= ~jwevg.epkzg;
		}
	}

	public bool OptionBit9
	{
		get
		{
			return (flags & jwevg.epkzh) == jwevg.epkzh;
		}
		set
		{
			if (value)
			{
				flags |= jwevg.epkzh;
				return;
			}
			flags &= ~jwevg.epkzh;
		}
	}

	public bool OptionBit7
	{
		get
		{
			return (flags & jwevg.epkzf) == jwevg.epkzf;
		}
		set
		{
			if (value)
			{
				flags |= jwevg.epkzf;
				return;
			}
			flags &= ~jwevg.epkzf;
		}
	}

	public DynamicMethodBody(string name) : base(name)
	{
		// maxStack starts at 8, and DynamicMethodFactory passes it to SetCode unless it is changed
		// first.
		maxStack = 8;
	}
}
