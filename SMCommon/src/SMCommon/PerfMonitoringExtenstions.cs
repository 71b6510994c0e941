namespace SMCommon
{
    static class PerfMonitoringExtenstions
    {
        /// <summary>
        /// Takes the executable path from the first WMI result for this process id, else from the
        /// process's main module. Returns null when neither gives a path.
        /// </summary>
        public static string GetMainModuleFileName(this System.Diagnostics.Process process)
        {
            string fileName = null;
            using (var searcher = new System.Management.ManagementObjectSearcher(
            string.Format(A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x8AD),
            process.Id)))
            {
                foreach (System.Management.ManagementObject managementObject in searcher.Get())
                {
                    fileName = managementObject[A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x924)]?.ToString();
                    break;
                }
            }

            if (fileName == null)
            {
                try
                {
                    fileName = process.MainModule?.FileName;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // An inaccessible or other-bitness process's main module cannot be read.
                }
            }

            return fileName;
        }
    }
}
