using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;

namespace CalvoTor
{
    /// <summary>
    /// Provides access to the key validation dll.
    /// </summary>
    public class ElneVex
    {
        #region Hid Keylok Dll Imports
        // use Marshal.GetDelegateForFunctionPointer
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint dKFUNC( int arg1, int arg2, int arg3, int arg4 );
        private dKFUNC pKFUNC;

        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        private delegate uint dKBLOCK( uint task, uint address, uint byteCount, ushort[] pArray );
        private dKBLOCK pKBLOCK;


        /// <summary>
        /// Loads the specified module into the address space of the calling process.
        /// The specified module may cause other modules to be loaded.
        /// </summary>
        /// <param name="fileLocation">name by which the dll may be known.</param>
        /// <returns></returns>
        [DllImport( "kernel32.dll", EntryPoint = "LoadLibrary" )]
        public static extern IntPtr LoadLibrary( string fileLocation );

        /// <summary>
        /// Retrieves the address of a procedure in the loaded dll.
        /// </summary>
        /// <param name="dllPointer">Handle to the loaded dll</param>
        /// <param name="procedureName">Name of the module procedure being retrieved</param>
        /// <returns></returns>
        [DllImport( "kernel32.dll", EntryPoint = "GetProcAddress" )]
        public static extern IntPtr GetProcAddress( IntPtr dllPointer, string procedureName );

        /// <summary>
        /// Frees the loaded dynamic - link library (DLL) module 
        /// </summary>
        /// <param name="dllPointer">Handle to the loaded DLL module. The LoadLibrary or 
        /// GetModuleHandle function returns this handle</param>
        /// <returns></returns>
        [DllImport( "kernel32.dll", EntryPoint = "FreeLibrary" )]
        public static extern bool FreeLibrary( IntPtr dllPointer );
        #endregion Hid Keylok Dll Imports


        /// <summary>
        /// Handle to the loaded dll
        /// </summary>
        private IntPtr dllPointer = IntPtr.Zero;

        /// <summary>
        /// Codes specific for this product.
        /// </summary>
        private ProductCode codes = ProductObjectCreator.CreateProductInstance();
        private ProductCode Codes
        {
            get
            {
                ProductCode newCodes = ProductObjectCreator.CreateProductInstance();
                
                if( newCodes.MyProductType != codes.MyProductType )
                {
                    codes = newCodes;
                    codes.LoadCodes();
                }

                return codes;
            }
        }

        /// <summary>
        /// Dll status return function - any thing other than 0 is an error.
        /// </summary>
        private readonly ushort KLCheck = 1;
        /// <summary>
        /// Authorize unit for block reads
        /// </summary>
        private readonly ushort ReadAuth = 2;
        /// <summary>
        /// Read unit serial number
        /// </summary>
        private readonly ushort GetSN = 3;
        /// <summary>
        /// Authorize unit for block writes
        /// </summary>
        private readonly ushort WriteAuth = 5;
        /// <summary>
        /// Read memory block using current authorization
        /// </summary>
        private readonly ushort ReadBlock = 84;
        /// <summary>
        /// Write memory block using current authorization
        /// </summary>
        private readonly ushort WriteBlock = 85;
        private string fileLocation = string.Empty;

        /// <summary>
        /// Gets the product type configured for this dongle.
        /// </summary>
        /// <returns></returns>
        public EnumProductType GetProductType()
        {
            return Codes.MyProductType;
        }


        /// <summary>
        /// Loads the embedded dll and copies it to disk if it is not already present.
        /// </summary>
        public ElneVex()
        {
            LoadAssembly();
            codes.LoadCodes();
        }

        ~ElneVex()
        {
            if( FreeLibrary( dllPointer ) == true )
            {
                // delete the assembly
                if( File.Exists( fileLocation ) )
                {
                    try
                    {
                        File.Delete( fileLocation );
                    }
                    catch( Exception ) { /* file is protected and cannot be removed */ }
                }
            }
        }

        /// <summary>
        /// Load the Keylok dll from this assembly. If the dll does not already exist in
        /// the C:\Documents and Settings\All users\ApplicationData\TorvoMex directory
        /// it is created there under a name built from the assembly GUID and version, and deleted after use.
        /// </summary>
        private void LoadAssembly()
        {
            try
            {
                Stream stream = null;

                if( System.Environment.Is64BitOperatingSystem == true )
                    stream = Assembly.GetExecutingAssembly().GetManifestResourceStream( "CalvoTor.kl2dll64.dll" );
                else
                    stream = Assembly.GetExecutingAssembly().GetManifestResourceStream( "CalvoTor.kl2dll32.dll" );
                
                // Get the assembly location.
                this.fileLocation = System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData );
                this.fileLocation += @"\TridentShared";

                // If the shared directory does not exist, create it.
                if( !Directory.Exists( fileLocation ) )
                    Directory.CreateDirectory( fileLocation );

                this.fileLocation += @"\" + GetAssemblyGuid() + "-" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ".dll";

                // If the Keylok dll does not already exist, copy it to the assembly location.
                if( !File.Exists( fileLocation ) )
                {
                    MemoryStream memStream = new MemoryStream();
                    stream.CopyTo( memStream );
                    File.WriteAllBytes( fileLocation, memStream.ToArray() );
                }
                
                // Call our dll initializer
                LoadLibrary();
            }
            catch( Exception ex )
            {
                ErrorLog.Write( ErrorLog.LogLocations.Deplorer, System.Diagnostics.EventLogEntryType.Error, "LoadAssembly", ex.ToString(), "Error loading USB assembly." );
                throw;
            }
        }

        /// <summary>
        /// Loads the native dongle DLL.
        /// </summary>
        /// <returns></returns>
        private void LoadLibrary()
        {
            FreeLibrary( this.dllPointer );
            this.dllPointer = LoadLibrary( this.fileLocation );

            if (IntPtr.Zero == dllPointer)
            {
                ErrorLog.Write( ErrorLog.LogLocations.Deplorer, System.Diagnostics.EventLogEntryType.Error, "LoadLibrary", "Error loading usb dongle library." );
                throw new Exception( "Error loading usb dongle library." );
            }

            // set the proper procedure name
            IntPtr prtKFUNC = IntPtr.Zero;
            IntPtr prtKBLOCK = IntPtr.Zero;
            if( System.Environment.Is64BitOperatingSystem == true )
            {
                prtKFUNC = GetProcAddress( dllPointer, @"KFUNC" );
                prtKBLOCK = GetProcAddress( dllPointer, @"KBLOCK" );
            }
            else
            {
                prtKFUNC = GetProcAddress( dllPointer, @"_KFUNC@16" );
                prtKBLOCK = GetProcAddress( dllPointer, @"_KBLOCK@16" );
            }

            // allign function pointers with our delegates
            pKFUNC = (dKFUNC)Marshal.GetDelegateForFunctionPointer( prtKFUNC, typeof( dKFUNC ) );
            pKBLOCK = (dKBLOCK)Marshal.GetDelegateForFunctionPointer( prtKBLOCK, typeof( dKBLOCK ) );
        }

        /// <summary>
        /// Gets the GUID from assembly
        /// </summary>
        /// <returns></returns>
        private static string GetAssemblyGuid()
        {
            object[] objects = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( GuidAttribute ), true );
            string guid = string.Empty;

            if( objects.Length > 0 && objects[0] is GuidAttribute )
                guid = new Guid( ((GuidAttribute)objects[0]).Value ).ToString();
            else
                guid = "ce9b04c8-3ebe-4276-9fea-9f707dad5249";

            return guid;
        }



        #region KL Dongle Methods

        /// <summary>
        /// Safe wrapper to call dll function 
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        /// <param name="arg3"></param>
        /// <param name="arg4"></param>
        /// <returns></returns>
        private uint KFUNC( int arg1, int arg2, int arg3, int arg4 )
        {
            uint retVal = 0;

            retVal = pKFUNC( arg1, arg2, arg3, arg4 );
            return retVal;
        }

        /// <summary>
        /// Safe wrapper to call dll function
        /// </summary>
        /// <param name="task"></param>
        /// <param name="address"></param>
        /// <param name="byteCount"></param>
        /// <param name="pArray"></param>
        /// <returns></returns>
        private uint KBLOCK( uint task, uint address, uint byteCount, ushort[] pArray )
        {
            uint retVal = 0;

            retVal = pKBLOCK( task, address, byteCount, pArray );
            return retVal;
        }

        /// <summary>
        /// Reads a block in memory from dongle
        /// </summary>
        /// <param name="StartAddress"></param>
        /// <param name="byteLength"></param>
        /// <returns></returns>
        public byte[] KLReadBlock( uint StartAddress, uint byteLength )
        {
            byte[] rData = new byte[byteLength];
            MemoryStream mem = new MemoryStream();

            uint count = byteLength;
            uint remainder = byteLength % 2;
            if( remainder != 0 )
            {
                for( uint i = remainder; i < 2; i++ ) count++;
            }
            count /= 2;
            ushort[] data = new ushort[count];

            // get data
            KBLOCK( ReadBlock, StartAddress, count, data );

            // convert to send back to caller
            foreach( ushort word in data )
            {
                mem.WriteByte( (byte)(word >> 8) );
                mem.WriteByte( (byte)(word & 0x00FF) );
            }

            mem.Position = 0;
            mem.Read( rData, 0, rData.Length );

            return rData;
        }

        /// <summary>
        /// Writes a block in memory to dongle
        /// </summary>
        /// <param name="StartAddress"></param>
        /// <param name="data"></param>
        public void KLWriteBlock( uint StartAddress, byte[] data )
        {
            MemoryStream mem = new MemoryStream();
            mem.Write( data, 0, data.Length );

            while( ( mem.Length % 2 ) != 0 )
                mem.WriteByte( (byte)0 );

            ushort[] sendData = new ushort[mem.Length / 2];

            mem.Position = 0;
            int i = 0;
            while( mem.Position < mem.Length && i < sendData.Length )
            {
                byte[] temp = new byte[2];
                mem.Read( temp, 0, temp.Length );
                sendData[i++] = (ushort)((temp[0] << 8) | temp[1]);
            }

            // send data
            KBLOCK( WriteBlock, StartAddress, (uint)sendData.Length, sendData );
        }

        /// <summary>
        /// Helper to work with 16 bit values
        /// </summary>
        /// <param name="val"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        private ushort RotateLeft( ushort val, int n )
        {
            uint lval = (uint)(((uint)val) << n);

            return (ushort)(lval & 0x0000ffff | lval >> 16);
        }

        /// <summary>
        /// Calls dll function and returns value
        /// </summary>
        /// <param name="check"></param>
        /// <param name="val1"></param>
        /// <param name="val2"></param>
        /// <param name="val3"></param>
        /// <returns></returns>
        private uint GetKFUNC( int check, int val1, int val2, int val3 )
        {
            uint retVal = KFUNC( check, val1, val2, val3 );

            return retVal;
        }

        /// <summary>
        /// Hid present validation method
        /// </summary>
        /// <returns></returns>
        public bool IsPresent()
        {
            bool isPresent = false;

            try
            {
                uint returnData = GetKFUNC( KLCheck, Codes.ValidateCode1, Codes.ValidateCode2, Codes.ValidateCode3 );
                ushort lsw = (ushort)(returnData & 0x0000ffff);
                ushort msw = (ushort)(returnData >> 16);

                returnData = GetKFUNC( RotateLeft( lsw, (msw & 0x07) ) ^ Codes.ReadCode3 ^ msw,
                                        RotateLeft( msw, (lsw & 0x0F) ),
                                        (ushort)(lsw ^ msw),
                                        0
                                        );

                lsw = (ushort)(returnData & 0x0000ffff);
                msw = (ushort)(returnData >> 16);

                if( lsw == Codes.ClientIDCode1 && msw == Codes.ClientIDCode2 )
                    isPresent = true;
            }
            catch( Exception ) { isPresent = false; }

            return isPresent;
        }

        /// <summary>
        /// HID Dog validation method
        /// </summary>
        /// <returns></returns>
        public void AuthorizeRead()
        {
            try
            {
                GetKFUNC( ReadAuth, Codes.ReadCode1, Codes.ReadCode2, Codes.ReadCode3 );
            }
            catch( Exception ) {}
        }
        
        /// <summary>
        /// KL dog validation method
        /// </summary>
        /// <returns></returns>
        public void AuthWrite()
        {
            try
            {
                GetKFUNC( WriteAuth, Codes.WriteCode1, Codes.WriteCode2, Codes.WriteCode3 );
            }
            catch( Exception ) {}
        }
        
        /// <summary>
        /// Reads serial number using randon data stream
        /// </summary>
        /// <returns></returns>
        public ushort ReadSerialNo()
        {
            try
            {
                byte[] seed = new byte[3];
                Random random = new Random();
                random.NextBytes( seed );

                uint sn = GetKFUNC( GetSN, seed[0], seed[1], seed[2] );

                return (ushort)sn;
            }
            catch( Exception ) { return 0; }
        }
        #endregion KL Dog Methods
    }
}
