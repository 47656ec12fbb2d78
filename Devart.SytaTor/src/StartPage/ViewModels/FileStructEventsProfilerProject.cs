/*
 * Builds the start-page entry for a recent file by reading the file as XML. The file name and
 * folder become the title and path. The first "connection" element supplies the target server,
 * read from its "string" attribute as a connection string, and the target category GUID, read from
 * its "category" attribute. The image and titles are the same for every storage type passed in.
 * Malformed XML, or attributes that fail to parse, leave the entry partly filled rather than
 * failing the load; a file that does not exist yields null.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Windows;
using System.Xml;

using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Controls;

namespace Devart.SytaTor.StartPage.ViewModels
{
    internal sealed class FileStructEventsProfilerProject : IFileMetadataProvider
    {
        /// <summary>
        /// Keys tried in this order to find the host in a connection string; the Port value is
        /// appended after it.
        /// </summary>
        private const string DataSourceString = "Data Source";
        private const string Server = "Server";
        private const string Host = "Host";
        private const string Port = "Port";

        public FrameworkElement GetImage(StorageType storageType, bool source)
        {
            // Every storage type and both source flags get the same 32x32 image, drawn for the
            // window skin colour.
            return XamlImage.LoadFrameworkElement(ServiceManager.Images.GetXaml(10300, SkinColors.Window), 32, 32);
        }

        public string GetServerTitle(StorageType storageType)
        {
            return StudioSR.Server;
        }

        public string GetDatabaseTitle(StorageType type)
        {
            return StudioSR.StartPageConnection;
        }

        public ViewModelBase LoadFileViewModel(string filePath)
        {
            // Null tells the caller to skip this file.
            if (!File.Exists(filePath))
            {
                return null;
            }

            CompareItemViewModel vm = new CompareItemViewModel();
            vm.Moniker = filePath;
            vm.Title = Path.GetFileName(filePath);
            vm.Path = Path.GetDirectoryName(filePath);
            // The target image and title are set before parsing, so they appear even if the XML
            // turns out to be unreadable.
            vm.TargetImage = GetImage(StorageType.Empty, false);
            vm.TargetServerTitle = GetServerTitle(StorageType.Empty);

            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(new StreamReader(filePath));
                reader.WhitespaceHandling = WhitespaceHandling.None;
                // A null XmlResolver stops the reader from fetching external resources, such as
                // DTDs, that the file refers to.
                reader.XmlResolver = null;

                reader.MoveToContent();
                // Scans nodes in document order until the first node named exactly "connection"
                // (ordinal, case-sensitive).
                while (reader.Read())
                {
                    if (string.Equals(reader.Name, "connection", StringComparison.Ordinal))
                    {
                        // Walks only this element's attributes; any attributes other than "string"
                        // and "category" are ignored.
                        while (reader.MoveToNextAttribute())
                        {
                            try
                            {
                                if (string.Equals(reader.Name, "string", StringComparison.Ordinal))
                                {
                                    vm.TargetServer = ReadServerName(reader.Value);
                                }
                                else if (string.Equals(reader.Name, "category", StringComparison.Ordinal))
                                {
                                    // A category value that is not a GUID throws FormatException,
                                    // which is swallowed like the other attribute failures.
                                    vm.TargetCategoryId = new Guid(reader.Value);
                                }
                            }
                            catch (InvalidOperationException)
                            {
                            }
                            catch (FormatException)
                            {
                            }
                        }

                        // Only the first connection element is used.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // XmlException and InvalidOperationException are swallowed, keeping whatever
                // fields were already set; other errors, such as an I/O failure when the file
                // vanished after the existence check, propagate.
                if (!(ex is XmlException) && !(ex is InvalidOperationException))
                {
                    throw;
                }
            }
            finally
            {
                reader?.Close();
            }

            return vm;
        }

        /// <summary>
        /// Uses the current element's text as a key into the provider service; a MessageException
        /// from that lookup yields null.
        /// </summary>
        private static IDatabaseProvider LoadProvider(XmlReader reader)
        {
            try
            {
                return ServiceManager.GetService<IDatabaseProviderService>()[reader.ReadString()];
            }
            catch (MessageException)
            {
                // skip unknown providers 
            }

            return null;
        }

        private static string ReadServerName(string connectionString)
        {
            // The builder comes from the SQL provider's factory, so parsing follows that
            // provider's connection-string rules.
            DbConnectionStringBuilder builder = (DbConnectionStringBuilder)((IFactory)ServiceManager.GetService<IDatabaseProviderService>()[Constants.SqlProviderId]).CreateObject("ConnectionString");
            try
            {
                builder.ConnectionString = connectionString;
                object host;
                // Example: "Data Source=db1;Port=5432" gives "db1:5432" and "Server=db1" gives
                // "db1"; with none of the three keys host stays null, which Convert.ToString turns
                // into an empty string, so "Port=1" alone gives ":1".
                if (!builder.TryGetValue(DataSourceString, out host))
                {
                    if (!builder.TryGetValue(Server, out host))
                    {
                        builder.TryGetValue(Host, out host);
                    }
                }

                object port;
                string hostColonPort = Convert.ToString(host);
                if (builder.TryGetValue(Port, out port))
                {
                    hostColonPort += string.Format(":{0}", port);
                }

                return hostColonPort;
            }
            catch (ArgumentException aex)
            {
                // An unparseable connection string or unsupported key lands here; it is traced and
                // an empty server name is returned.
                Tracer.WriteException(aex);
            }
            catch (NotSupportedException nsex)
            {
                Tracer.WriteException(nsex);
            }

            return string.Empty;
        }
    }
}
