/*
 * The endpoint agent's part, and no more: creates the Hyper-V module, looks a command up by its
 * Name, builds a request from name=value arguments (host, user and password address the target
 * host; every other name is a command argument), runs the command and prints what it answered.
 * With no command it prints the module's id, version and command names.
 */
using System;
using System.Linq;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module;
using DraroTec.ManagementEndpoint.Module.HyperV;

BradeVanModuleHyperV module = new BradeVanModuleHyperV();
if (args.Length == 0)
{
	Console.WriteLine("id: " + module.ModuleID);
	Console.WriteLine("version: " + module.GetModuleVersion());
	foreach (RalteBexModuleCIMCommandBase each in module.Commands)
	{
		Console.WriteLine("command: " + each.Name);
	}
	return 0;
}

RalteBexModuleCIMCommandBase command = module.Commands.FirstOrDefault(each => each.Name == args[0]);
if (command == null)
{
	Console.Error.WriteLine("no command named " + args[0]);
	return 2;
}
DraroTecRequest request = new DraroTecRequest();
foreach (string argument in args.Skip(1))
{
	int split = argument.IndexOf('=');
	string name = split < 0 ? argument : argument.Substring(0, split);
	string value = split < 0 ? "" : argument.Substring(split + 1);
	switch (name)
	{
		case "host": request.TargetDevice = value; break;
		case "user": request.UserName = value; break;
		case "password": request.Password = value; break;
		default: request.Arguments[name] = value; break;
	}
}

ResponseBuilder builder = new ResponseBuilder();
int status = 0;
try
{
	command.HandleRequest(request, builder);
}
catch (Exception exception)
{
	Console.WriteLine("exception: " + exception.GetType().Name + ": " + exception.Message);
	status = 1;
}
Console.WriteLine("columns: " + string.Join(" | ", builder.Columns.Select(column => column.Name)));
foreach (object[] row in builder.Rows)
{
	Console.WriteLine("row: " + string.Join(" | ", row.Select(cell => cell is Array array ? string.Join(",", array.Cast<object>()) : Convert.ToString(cell))));
}
foreach (var field in builder.Fields)
{
	Console.WriteLine("parameter: " + field.Key + " = " + field.Value);
}
foreach (string message in builder.Messages)
{
	Console.WriteLine("message: " + message);
}
foreach (string error in builder.Errors)
{
	Console.WriteLine("error: " + error);
}
Console.WriteLine("exit code: " + builder.ExitCode);
return status;
