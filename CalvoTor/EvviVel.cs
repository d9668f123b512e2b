using Aladdin.HASP;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;

namespace CalvoTor
{
    /// <summary>
    /// Provides access to the HASP key.
    /// </summary>
    public class EvviVel
    {
        /// <summary>
        /// HASP feature for all keys.
        /// </summary>
        private static HaspFeature feature = HaspFeature.Default;

        /// <summary>
        /// The Aladdin hasp object.
        /// </summary>
        private Hasp hasp;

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
                    LoadAssembly();
                    
                    if( isLoggedIn )
                    {
                        isLoggedIn = false;
                        this.Close();
                    }
                }

                return codes;
            }
        }

        /// <summary>
        /// Gets the product type configured for this dongle.
        /// </summary>
        /// <returns></returns>
        public EnumProductType GetProductType()
        {
            return Codes.MyProductType;
        }

        /// <summary>
        /// Loads the product codes and deploys the HASP dlls when the product uses them.
        /// </summary>
        public EvviVel()
        {
            if( GetProductType() != EnumProductType.TrAVL_TXT && GetProductType() != EnumProductType.TriComm )
            {
                codes.LoadCodes();
                LoadAssembly();
            }

            hasp = new Hasp( feature );
        }

        /// <summary>
        /// The name of an embedded dll and the stream holding its contents.
        /// </summary>
        struct DllFile
        {
            public string fileName;
            public Stream fileStream;
            public DllFile( string name, Stream s )
            {
                fileName = name;
                fileStream = s;
            }
        }

        /// <summary>
        /// Load the HASP dll from this assembly. If the dll does not already exist in
        /// the C:\Documents and Settings\All users\ApplicationData\TorvoMex directory
        /// it is created there. It will remain there and then can be used for any other software
        /// using this library.
        /// </summary>
        private void LoadAssembly()
        {
            List<DllFile> dllFiles = new List<DllFile>();
            string apiDllFilenameX86 = string.Empty;
            string apiDllFilenameX64 = string.Empty;
            string productDllFilenameX86 = string.Empty;
            string productDllFilenameX64 = string.Empty;
            string folderLocation = string.Empty;
            string environmentPath = string.Empty;

            try
            {
                productDllFilenameX86 = Codes.DllFileName;
                productDllFilenameX64 = Codes.DllFileName.Replace("hasp_windows_", "hasp_windows_x64_");
                apiDllFilenameX86 = "apidsp_windows.dll";
                apiDllFilenameX64 = "apidsp_windows_x64.dll";
                
                // Get streams to embedded .dll files.
                if ( Environment.Is64BitProcess == true )
                {
                    dllFiles.Add( new DllFile( productDllFilenameX64, Assembly.GetExecutingAssembly().GetManifestResourceStream( "CalvoTor." + productDllFilenameX64 ) ) );
                    dllFiles.Add( new DllFile( apiDllFilenameX64, Assembly.GetExecutingAssembly().GetManifestResourceStream( "CalvoTor." + apiDllFilenameX64 ) ) );
                }
                else
                {

                    dllFiles.Add( new DllFile( productDllFilenameX86, Assembly.GetExecutingAssembly().GetManifestResourceStream( "CalvoTor." + productDllFilenameX86 ) ) );
                    dllFiles.Add( new DllFile( apiDllFilenameX86, Assembly.GetExecutingAssembly().GetManifestResourceStream( "CalvoTor." + apiDllFilenameX86 ) ) );
                }

                // Get our location for the dlls.
                folderLocation = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );
                folderLocation += @"\TridentShared";
                
                // Create our directory if it doesn't exist.
                if( !Directory.Exists( folderLocation ) )
                    Directory.CreateDirectory( folderLocation );

                dllFiles.ForEach(
                    file =>
                    {
                        string deployedPath = folderLocation + @"\" + file.fileName;

                        // If this dll doesn't already exist (i.e. it's a new program) then create it.
                        if( !File.Exists( deployedPath ) )
                        {
                            // Copy the file
                            MemoryStream memStream = new MemoryStream();
                            file.fileStream.CopyTo( memStream );
                            File.WriteAllBytes( deployedPath, memStream.ToArray() );

                            // Make sure the user can use it.
                            FileSecurity fileSecurity = File.GetAccessControl( deployedPath );
                            FileSystemAccessRule fsar = new FileSystemAccessRule( "BUILTIN\\Users", FileSystemRights.ReadAndExecute, AccessControlType.Allow );
                            fileSecurity.AddAccessRule( fsar );
                            File.SetAccessControl( deployedPath, fileSecurity );
                        }
                    }
                );

                // Add dll to environment path if it is not present.
                environmentPath = Environment.GetEnvironmentVariable("PATH");
                if( !environmentPath.Contains( folderLocation ) )
                {
                    environmentPath += @";" + folderLocation;
                    Environment.SetEnvironmentVariable( "PATH", environmentPath, EnvironmentVariableTarget.Process);
                }
            }
            catch( Exception ex )
            {
                ErrorLog.Write( ErrorLog.LogLocations.Deplorer, System.Diagnostics.EventLogEntryType.Error, "LoadAssembly", ex.ToString(),
                    "Error loading USB assembly.\r\n" +
                    "DLL Filename: " + productDllFilenameX86 + "\r\n" +
                    "API Filename: " + apiDllFilenameX86 + "\r\nFile Location: " + folderLocation + "\r\n" );
                throw;
            }
        }

        /// <summary>
        /// Checks for HASP and returns true if the hasp called with no errors.
        /// </summary>
        public bool IsPresent()
        {
            bool isPresent = false;

            if( CheckLogin( Codes.Scope ) )
            {
                string xmlData = string.Empty;
                HaspStatus status = this.hasp.GetSessionInfo( Hasp.SessionInfo, ref xmlData );
                if( status == HaspStatus.StatusOk )
                    isPresent = true;
            }

            return isPresent;
        }

        private bool isLoggedIn = false;

        /// <summary>
        /// Logs in to the hasp if not already logged in.
        /// </summary>
        /// <param name="scope">All operations within the scope can access and manage the associated secure container.  By using a scope to describe whether key objects can share secure containers or grant/deny
        /// operations on a secure container, all objects are separated into different groups.The scope is described using a subset of the XML language and consists of nodes and attributes of the nodes. There are two types
        /// of nodes that are used in a scope element:  node with no children nodes - depending on its position, it allows or denies access to a secure container or its operations.</param>
        /// <returns>True is logged in successfully,false on failure.</returns>
        public bool CheckLogin( string scope )
        {
            if( this.isLoggedIn )
            {
                string xmlData = string.Empty;
                HaspStatus status = this.hasp.GetSessionInfo( Hasp.KeyInfo, ref xmlData );

                if( status != HaspStatus.StatusOk )
                    this.Close();
            }

            if( !this.isLoggedIn )
            {
                HaspStatus status = this.hasp.Login( Codes.VendorCode, scope );
                if( status == HaspStatus.StatusOk )
                    this.isLoggedIn = true;
            }

            return this.isLoggedIn;
        }

        /// <summary>
        /// Closes a hasp.  Returns true once closed.
        /// </summary>
        public bool Close()
        {
            bool result = false;
            if( this.hasp != null )
            {
                HaspStatus status = this.hasp.Logout();
                this.isLoggedIn = false;
                if( status == HaspStatus.StatusOk )
                    result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns the 8 character hasp serial number.
        /// </summary>
        public string GetSerialNumber()
        {
            string sn = string.Empty;

            string xmlKeyInfo = null;
            HaspStatus status = this.hasp.GetSessionInfo( Hasp.KeyInfo, ref xmlKeyInfo );

            if( status == HaspStatus.StatusOk )
            {
                XmlReader reader = XmlReader.Create( new StringReader( xmlKeyInfo ) );

                reader.ReadToFollowing( "haspid" );
                sn = reader.ReadString();

                reader.Close();
            }

            return sn;
        }

        /// <summary>
        /// Returns the current date time of the HASP.
        /// May be DateTime.MinValue if something goes wrong.
        /// </summary>
        public DateTime GetCurrentDateTime()
        {
            DateTime currentDateTime = DateTime.MinValue;

            HaspStatus status = this.hasp.GetRtc( ref currentDateTime );
            if( status != HaspStatus.StatusOk )
                currentDateTime = DateTime.MinValue;

            return currentDateTime;
        }

        /// <summary>
        /// Provides a list of connected hasp keys. Call this to determine if one is connected.
        /// </summary>
        public List<string> GetConnectedUsbDongles()
        {
            List<string> connectedKeys = new List<string>();

            // Get XML scope for just this vendor.
            string xmlGetInfo = string.Empty;
            xmlGetInfo = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                "<haspformat root=\"hasp_info\">" +
                "    <hasp>" +
                "        <attribute name=\"id\" />" +
                "        <attribute name=\"type\" />" +
                "        <feature>" +
                "            <attribute name=\"id\" />" +
                "        </feature>" +
                "    </hasp>" +
                "</haspformat>";

            string queryResults = null;
            HaspStatus status = Hasp.GetInfo( Codes.Scope, xmlGetInfo, Codes.VendorCode, ref queryResults );

            if( status == HaspStatus.StatusOk )
            {
                XmlReader reader = XmlReader.Create( new StringReader( queryResults ) );

                while( reader.ReadToFollowing( "hasp" ) )
                {
                    string attribute = reader[ "id" ];
                    if( !string.IsNullOrEmpty( attribute ) )
                        connectedKeys.Add( attribute );
                }
                reader.Close();
            }

            return connectedKeys;
        }

        /// <summary>
        /// Reads a block in memory from dongle
        /// </summary>
        /// <param name="StartAddress"></param>
        /// <param name="byteLength"></param>
        /// <returns></returns>
        public byte[] ReadBlock(int StartAddress, int byteLength)
        {
            byte[] mFile = new byte[byteLength];
            // log in to hasp
            if (CheckLogin(Codes.Scope) == true)
            {
                // get valid access to memory file
                HaspFile file = this.hasp.GetFile(HaspFileId.ReadWrite);
                // get data from memory file
                HaspStatus status = file.Read(mFile, StartAddress, mFile.Length);

                if (status != HaspStatus.StatusOk)
                    throw new Exception();
            }
            return mFile; 
        }

        /// <summary>
        /// Writes a block in memory to dongle
        /// </summary>
        /// <param name="StartAddress"></param>
        /// <param name="data"></param>
        public void WriteBlock(int StartAddress, byte[] data )
        {
            // log in to hasp

            if( CheckLogin( Codes.Scope ) == true )
            {
                // get valid access to memory file
                HaspFile file = this.hasp.GetFile( HaspFileId.ReadWrite );
                // write data to memory file
                HaspStatus status = file.Write( data, StartAddress, data.Length );

                if( status != HaspStatus.StatusOk )
                    throw new Exception();
            }
        }
    }
}
