/*
 * Stand-in for the endpoint agent's response builder (module SDK). A command defines columns, adds
 * rows, key/value fields and messages, and sets an exit code; the agent sends that back. The
 * several names the module's files use for one thing (AddFieldDefinition/AddColumn,
 * AddEntry/AddRow, AddField/AddMetadata/SetExtendedData, the exit-code setters) call one member.
 */
using System;
using System.Collections.Generic;

namespace CytaTro.Server.DraroTec;

public class ResponseBuilder
{
	public const string REMOTE_ACCESS_LIMITATION = "REMOTE_ACCESS_LIMITATION";

	public List<(string Name, string Caption, Type Type)> Columns { get; } = new List<(string, string, Type)>();

	public List<object[]> Rows { get; } = new List<object[]>();

	public Dictionary<string, object> Fields { get; } = new Dictionary<string, object>();

	public List<string> Errors { get; } = new List<string>();

	public List<string> ErrorMessages => Errors;

	public List<string> Messages { get; } = new List<string>();

	public int ExitCode { get; set; }

	public int ReturnValue
	{
		get => ExitCode;
		set => ExitCode = value;
	}

	public int InternalProcessingError
	{
		get => ExitCode;
		set => ExitCode = value;
	}

	public int ErrorValue
	{
		get => ExitCode;
		set => ExitCode = value;
	}

	public long RowCount { get; set; }

	public string ProbeVersionSource { get; set; } = "";

	public void AddColumn(string name, string caption, Type type, bool visible, bool sortable, bool searchable)
	{
		Columns.Add((name, caption, type));
	}

	public void AddColumn(string name, string caption, RuntimeTypeHandle type, bool visible, bool sortable, bool searchable)
	{
		AddColumn(name, caption, Type.GetTypeFromHandle(type), visible, sortable, searchable);
	}

	public void AddFieldDefinition(string name, string caption, Type type, bool visible, bool sortable = false)
	{
		AddColumn(name, caption, type, visible, sortable, false);
	}

	public void AddRow(object[] values)
	{
		Rows.Add(values);
	}

	public void AddEntry(object[] values)
	{
		AddRow(values);
	}

	public void AddData(int value)
	{
		AddRow(new object[] { value });
	}

	public void AddField(string name, object value)
	{
		Fields[name] = value;
	}

	public void AddMetadata(string name, string value)
	{
		AddField(name, value);
	}

	public void SetExtendedData(string name, string value)
	{
		AddField(name, value);
	}

	public void SetMarvinResultCount(long count)
	{
		RowCount = count;
	}

	public void SetRemoteExecutionExitCode(int exitCode)
	{
		ExitCode = exitCode;
	}

	public void AddError(string message)
	{
		Errors.Add(message);
	}

	public void AddWarningMessage(string message)
	{
		Messages.Add(message);
	}

	public void addMessage(string message)
	{
		Messages.Add(message);
	}
}

public class PrivilegeCheck
{
	public enum RequiredPrivilege
	{
		DiskToolsPrivileges
	}
}

public class DraroTecResponse
{
	public string ResponseStatus { get; set; } = "";
}

public class DraroTecSingleResponse
{
	public Dictionary<string, global::CytaTro.Utils.RUDataTable> DataTable { get; } = new Dictionary<string, global::CytaTro.Utils.RUDataTable>();
}
