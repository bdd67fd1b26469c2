using System;

internal sealed class DirectInvoker : rjqem
{
	private Delegate target;

	private long identifier;

	private bool flag;

	public long yptcr
	{
		get
		{
			return identifier;
		}
		set
		{
			identifier = value;
		}
	}

	public bool yptcp => true;

	public bool yptcq
	{
		get
		{
			return flag;
		}
		set
		{
			flag = value;
		}
	}

	public DirectInvoker(Delegate target, bool flag)
	{
		this.target = target;
		yptcq = flag;
	}

	public object foclj(object instance, object[] arguments)
	{
		return target.DynamicInvoke(arguments);
	}
}
