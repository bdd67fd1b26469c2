using System;
using System.Management;
using System.Runtime.Versioning;
using System.Threading;

namespace DraroTec.ManagementEndpoint.Module.Helper;

/// <summary>
/// Finds Hyper-V objects in a WMI scope and waits for the jobs their methods start.
/// </summary>
[SupportedOSPlatform("windows")]
public static class ManagementHelper
{
    /// <summary>
    /// The virtual machine whose Name (its id) is the given text, or null when none matches.
    /// </summary>
    public static ManagementObject GetVirtualMachine(string name, ManagementScope scope)
    {
        string wql = string.Format("SELECT * FROM Msvm_ComputerSystem WHERE Name = '{0}'", name);
        using var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(wql));
        foreach (ManagementObject virtualMachine in searcher.Get())
        {
            return virtualMachine;
        }
        return null;
    }

    /// <summary>
    /// The first instance of a class, such as the host's Msvm_VirtualSystemManagementService.
    /// </summary>
    public static ManagementObject GetServiceObject(ManagementScope scope, string className)
    {
        using var managementClass = new ManagementClass(scope, new ManagementPath(className), null);
        foreach (ManagementObject service in managementClass.GetInstances())
        {
            return service;
        }
        return null;
    }

    /// <summary>
    /// Waits for the job a method returned in its Job out parameter; true when it completed.
    /// </summary>
    public static bool WaitForJob(ManagementBaseObject outParams, ManagementScope scope)
    {
        const ushort JobStarting = 3;
        const ushort JobRunning = 4;
        const ushort JobCompleted = 7;

        using var job = new ManagementObject(scope, new ManagementPath((string)outParams["Job"]), null);
        job.Get();
        while ((ushort)job["JobState"] == JobStarting || (ushort)job["JobState"] == JobRunning)
        {
            Thread.Sleep(100);
            job.Get();
        }
        return (ushort)job["JobState"] == JobCompleted;
    }
}
