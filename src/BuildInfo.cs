using System.Management;

internal static class BuildInfo
{
    /// <summary>
    /// Reads the processor id from WMI, which Mono does not have: there this throws.
    /// </summary>
    public static string GetCpuId()
    {
        using (var searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
        {
            foreach (ManagementObject processor in searcher.Get())
            {
                return processor["ProcessorId"] as string;
            }
        }
        return null;
    }
}
