using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ZalroLor.Methods
{
    /// <summary>
    /// 文件(夹)id辅助类。id保存在NTFS对象标识(Object ID)的前8个字节里,
    /// 文件夹移动或重启程序后不变,也可以写给另一个文件夹。
    /// </summary>
    public static class FileHelper
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_ALL = 0x00000007;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        private const uint FSCTL_SET_OBJECT_ID = 0x00090098;
        private const uint FSCTL_DELETE_OBJECT_ID = 0x000900A0;
        private const uint FSCTL_CREATE_OR_GET_OBJECT_ID = 0x000900C0;
        /// <summary>
        /// FILE_OBJECTID_BUFFER: ObjectId, BirthVolumeId, BirthObjectId, DomainId, 16 bytes each.
        /// </summary>
        private const int OBJECTID_BUFFER_SIZE = 64;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
            uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, byte[] lpInBuffer, int nInBufferSize,
            byte[] lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// 获取文件(夹)id, 失败返回0
        /// </summary>
        public static long GetFileId(string path)
        {
            try
            {
                using (SafeFileHandle handle = Open(path, GENERIC_READ))
                {
                    byte[] buffer = new byte[OBJECTID_BUFFER_SIZE];
                    int returned;
                    // Gives the object id the file already has, or makes one that stays with it.
                    if (handle.IsInvalid || !DeviceIoControl(handle, FSCTL_CREATE_OR_GET_OBJECT_ID, null, 0, buffer, buffer.Length, out returned, IntPtr.Zero))
                    {
                        return 0;
                    }
                    return BitConverter.ToInt64(buffer, 0);
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 设置文件(夹)id
        /// </summary>
        public static bool SetFileId(string path, long id)
        {
            if (id == 0)
            {
                return false;
            }
            try
            {
                using (SafeFileHandle handle = Open(path, GENERIC_READ | GENERIC_WRITE))
                {
                    if (handle.IsInvalid)
                    {
                        return false;
                    }
                    byte[] buffer = new byte[OBJECTID_BUFFER_SIZE];
                    BitConverter.GetBytes(id).CopyTo(buffer, 0);
                    // Object ids are unique on a volume, so the rest of the 16 bytes is new each
                    // time: the source folder keeps its own id when both lie on one volume.
                    Array.Copy(Guid.NewGuid().ToByteArray(), 0, buffer, 8, 8);
                    int returned;
                    DeviceIoControl(handle, FSCTL_DELETE_OBJECT_ID, null, 0, null, 0, out returned, IntPtr.Zero);
                    return DeviceIoControl(handle, FSCTL_SET_OBJECT_ID, buffer, buffer.Length, null, 0, out returned, IntPtr.Zero);
                }
            }
            catch
            {
                return false;
            }
        }

        private static SafeFileHandle Open(string path, uint access)
        {
            // Backup semantics lets CreateFile open a folder as well as a file.
            return CreateFile(path, access, FILE_SHARE_ALL, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
        }
    }
}
