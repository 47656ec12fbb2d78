/*
 * Builds and renders filter predicates over event columns and predicate sources, and reads and
 * writes profiler documents as XML. PredicateExpression keeps an ordered list of comparisons,
 * operators and nested expressions, and checks on each add that operators and operands alternate
 * and that a comparator's type fits its source. Rendering walks that list into parenthesised text,
 * where Comparator, PredicateSource and PredicateValue each write their own part. Comparators and
 * sources come either from XML descriptions or from rows of a SqlDataReader.
 * ProfilerDocumentSerializer is one shared instance that writes a root holding a connection
 * element and the serialized document, then reads them back and falls back to a legacy connection
 * layout when the root has no version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Devart.Common;
using Devart.Data.SqlServer;
using Devart.SytaTor;
using Devart.SytaTor.SqlServer.Trace.Filter;
using Devart.SytaTor.SqlServer.Trace.Template;
using Devart.SytaTor.Utils;
using Devart.Shell;

namespace Devart.SytaTor.SqlServer.Trace
{
    /// <summary>
    /// Holds a filter as a flat ordered list in which operands (comparisons or nested expressions)
    /// and operators must alternate, except that Not may open the list. Every Add method returns
    /// this so calls can be chained, e.g. AddPredicate(a, c, 1).AddOperator(And).AddPredicate(b, c,
    /// 2).
    /// </summary>
    internal class PredicateExpression : IPredicateDeclaration, IEnumerable<IPredicateDeclaration>
    {
        /// <summary>
        /// The items in render order; only the Add methods and RemoveTrailingOperator change it,
        /// and each add inspects the last item so the alternation holds.
        /// </summary>
        private List<IPredicateDeclaration> items;

        public PredicateExpression()
        {
            items = new List<IPredicateDeclaration>();
        }

        public bool IsEmpty
        {
            get
            {
                return items.Count == 0;
            }
        }

        /// <summary>
        /// A nested expression counts as one operand, so it is accepted only as the first item or
        /// right after an operator; it is not checked for emptiness, and an empty nested expression
        /// makes rendering throw later.
        /// </summary>
        public PredicateExpression AddExpression(PredicateExpression expression)
        {
            if (items.Count > 0 && items.Last().GetType() != typeof(OperatorPredicate))
                throw new ArgumentException("The predicate expression must follow the operator.");
            items.Add(expression);
            return this;
        }

        /// <summary>
        /// The three column overloads differ only in how the value becomes text; each types the
        /// value with the column's data type, so rendering picks quoting from the column type, not
        /// from the comparator.
        /// </summary>
        public PredicateExpression AddPredicate(ColumnDefinition eventColumn, Comparator comparator, object value)
        {
            return AddEventColumnPredicate(eventColumn, comparator, new PredicateValue(value, eventColumn.GetDataType()));
        }

        public PredicateExpression AddPredicate(ColumnDefinition eventColumn, Comparator comparator, string value)
        {
            return AddEventColumnPredicate(eventColumn, comparator, new PredicateValue(value, eventColumn.GetDataType()));
        }

        public PredicateExpression AddPredicate(ColumnDefinition eventColumn, Comparator comparator, int value)
        {
            return AddEventColumnPredicate(eventColumn, comparator, new PredicateValue(value, eventColumn.GetDataType()));
        }

        /// <summary>
        /// Same as the column overloads, but the value is typed with the source's own Type.
        /// </summary>
        public PredicateExpression AddPredicate(PredicateSource source, Comparator comparator, object value)
        {
            return AddSourcePredicate(source, comparator, new PredicateValue(value, source.Type));
        }

        public PredicateExpression AddPredicate(PredicateSource source, Comparator comparator, string value)
        {
            return AddSourcePredicate(source, comparator, new PredicateValue(value, source.Type));
        }

        public PredicateExpression AddPredicate(PredicateSource source, Comparator comparator, int value)
        {
            return AddSourcePredicate(source, comparator, new PredicateValue(value, source.Type));
        }

        /// <summary>
        /// On an empty list only Not is accepted; on a non-empty list any operator, Not included,
        /// is rejected when the last item is already an operator. So "Not, x" and "x, And, y"
        /// build, while "And, x" or "x, And, Not, y" throw ArgumentException.
        /// </summary>
        public PredicateExpression AddOperator(PredicateOperatorName operatorName)
        {
            if (items.Count > 0)
            {
                if (items.Last().GetType() == typeof(OperatorPredicate))
                    throw new ArgumentException(
                    $"The '{operatorName}' operator can't follow the '{items.Last()}' operator. The '{operatorName}' operator must follow the predicate of expression.");
            }
            else if (operatorName != PredicateOperatorName.Not)
            {
                throw new ArgumentException($"The '{operatorName}' operator can not be first.");
            }
            items.Add(new OperatorPredicate(operatorName));
            return this;
        }

        /// <summary>
        /// Enumerates the live list, so changing the expression during enumeration fails the way
        /// List&lt;T&gt; enumeration does.
        /// </summary>
        public IEnumerator<IPredicateDeclaration> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <summary>
        /// Renders the whole expression and compares the text length with a fixed budget; an empty
        /// list returns false up front because the rendering method throws on it.
        /// </summary>
        public bool ExceedsMaxLength()
        {
            if (items.Count == 0)
                return false;
            var builder = new StringBuilder();
            ((IPredicateDeclaration)this).ToString(builder);
            // Text longer than the returned limit is rejected. Room is held back for the combined
            // length of the source and the application name plus 10: 64 + 34 + 10 = 108, so the expression
            // text may be at most 2646 - 108 = 2538 characters, parentheses included.
            return builder.Length > 2646 - ("[CE79811F-1A80-40E1-8F5D-7445A3F375E7].sqlserver.client_app_name".Length + TraceLoadResult.ClientAppName.Length + 10);
        }

        /// <summary>
        /// Gives the same text as the interface rendering, but an empty expression yields an empty
        /// string instead of an exception.
        /// </summary>
        public override string ToString()
        {
            if (items.Count == 0)
                return string.Empty;
            var builder = new StringBuilder();
            ((IPredicateDeclaration)this).ToString(builder);
            return builder.ToString();
        }

        /// <summary>
        /// Drops at most one operator from the end, e.g. "x, And" becomes "x", which leaves a list
        /// that renders without a dangling operator.
        /// </summary>
        internal void RemoveTrailingOperator()
        {
            if (items.Count > 0 && items.Last().GetType() == typeof(OperatorPredicate))
            {
                items.RemoveAt(items.Count - 1);
            }
        }

        /// <summary>
        /// Re-adds an already built declaration through the same checks as the public Add methods;
        /// anything that is neither an operator nor a comparison, including a nested
        /// PredicateExpression, raises InvalidCastException.
        /// </summary>
        internal void AddDeclaration(IPredicateDeclaration predicate)
        {
            Devart.Guard.ArgumentNotNull(predicate, "predicate");
            var operatorDeclaration = predicate as OperatorPredicate;
            if (operatorDeclaration == null)
            {
                var predicateDeclaration = predicate as ComparePredicate;
                if (predicateDeclaration == null)
                    throw new InvalidCastException("The argument can only be operator or predicate.");
                // Column sources are tested first because only they go through the extra
                // column-type rule; the value is reused as given rather than re-typed from the
                // source.
                if (predicateDeclaration.Source is ColumnDefinition eventColumn)
                {
                    AddEventColumnPredicate(eventColumn, predicateDeclaration.Comparator, predicateDeclaration.Value);
                    return;
                }
                if (!(predicateDeclaration.Source is PredicateSource source))
                    throw new InvalidCastException("The source of predicate can only be column of event or predicate source.");
                AddSourcePredicate(source, predicateDeclaration.Comparator, predicateDeclaration.Value);
                return;
            }
            // The operator is converted to its name by an explicit conversion on OperatorPredicate, and that
            // name then goes through the ordering checks in AddOperator.
            AddOperator((PredicateOperatorName)operatorDeclaration);
        }

        /// <summary>
        /// Three checks run in order: the position rule, the type rule, then the column-type rule.
        /// The first to fail throws ArgumentException and nothing is added.
        /// </summary>
        private PredicateExpression AddEventColumnPredicate(ColumnDefinition eventColumn, Comparator comparator, PredicateValue value)
        {
            if (items.Count > 0 && items.Last().GetType() != typeof(OperatorPredicate))
                throw new ArgumentException("The predicate must follow the operator.");
            // A comparator with no type accepts any source. Otherwise EventTypeInfo.AreCompatible must accept the
            // source type against the comparator type, or the predicate is refused.
            if (comparator.Type != null
                && !EventTypeInfo.AreCompatible(eventColumn.GetDataType(), comparator.Type))
                throw new ArgumentException("The comparator and source column must have the same data type, and the data type of the source cannot be converted.");
            // Only event columns whose GetColumnType() result is "data" may be used in a filter.
            if (!ReferenceEquals(eventColumn.GetColumnType(), "data"))
                throw new ArgumentException("The usage method of event column can be only 'data'.");
            items.Add(new ComparePredicate(eventColumn, comparator, value));
            return this;
        }

        /// <summary>
        /// Like AddEventColumnPredicate without the column-type rule, since PredicateSource has no
        /// column type to check.
        /// </summary>
        private PredicateExpression AddSourcePredicate(PredicateSource source, Comparator comparator, PredicateValue value)
        {
            if (items.Count > 0 && items.Last().GetType() != typeof(OperatorPredicate))
                throw new ArgumentException("The predicate must follow the operator.");
            if (comparator.Type != null
                && !EventTypeInfo.AreCompatible(source.Type, comparator.Type))
                throw new ArgumentException("The comparator and source column must have the same data type, and the data type of the source cannot be converted.");
            items.Add(new ComparePredicate(source, comparator, value));
            return this;
        }

        /// <summary>
        /// Writes "(" then each item followed by one space, then removes the last space and closes,
        /// so items [p, And, q] give "(" + p + " " + And + " " + q + ")". Nested expressions add
        /// their own parentheses. The empty check matters because otherwise the removal would strip
        /// the "(" itself.
        /// </summary>
        void IPredicateDeclaration.ToString(StringBuilder builder)
        {
            if (items.Count == 0)
                throw new InvalidOperationException("There is no predicate expression.");
            builder.Append('(');
            for (var index = 0; index < items.Count; ++index)
            {
                items[index].ToString(builder);
                builder.Append(' ');
            }
            builder.Remove(builder.Length - 1, 1);
            builder.Append(')');
        }
    }

    /// <summary>
    /// An operand value kept as text, together with the event type that decides how it is written.
    /// </summary>
    [DebuggerDisplay("{Value} : {Type.Name}")]
    internal class PredicateValue : IPredicateDeclaration
    {
        private string value;
        private EventTypeInfo type;

        /// <summary>
        /// The type and its name must be present because rendering switches on the name; the value
        /// itself may be null.
        /// </summary>
        internal PredicateValue(string value, EventTypeInfo type)
        {
            Devart.Guard.ArgumentNotNull(type, "type");
            Devart.Guard.ArgumentNotNullOrEmpty(type.Name, "type.Name");
            Value = value;
            Type = type;
        }

        /// <summary>
        /// A null object becomes the empty string and any other object uses its ToString(), so a
        /// bool true becomes "True", which the boolean case still reads as 1 because it ignores
        /// case.
        /// </summary>
        internal PredicateValue(object value, EventTypeInfo type)
          : this(value == null ? string.Empty : value.ToString(), type)
        {
        }

        /// <summary>
        /// The number becomes text once here; the numeric rendering cases write it back unchanged
        /// inside parentheses.
        /// </summary>
        internal PredicateValue(int value, EventTypeInfo type)
          : this(value.ToString(), type)
        {
        }

        /// <summary>
        /// Copies text into the builder and doubles every quote character, e.g. O'Brien with quote
        /// ' becomes O''Brien; null text appends nothing, so a null value renders as an empty
        /// quoted literal.
        /// </summary>
        internal static void AppendEscaped(string text, char quote, StringBuilder builder)
        {
            if (text == null)
                return;
            for (var index = 0; index < text.Length; ++index)
            {
                var ch = text[index];
                builder.Append(ch);
                if (quote == ch)
                    builder.Append(ch);
            }
        }

        public string Value
        {
            get
            {
                return value;
            }
            private set
            {
                this.value = value;
            }
        }

        public EventTypeInfo Type
        {
            get
            {
                return type;
            }
            private set
            {
                type = value;
            }
        }

        void IPredicateDeclaration.ToString(StringBuilder builder)
        {
            if (Type == null)
                throw new InvalidOperationException("The type of predicate value is unknown.");
            var name = Type.Name;
            switch (name)
            {
                // Only "true" or "1", in any case, give (1); everything else, including null,
                // empty or "yes", gives (0).
                case "boolean":
                    if (string.Equals(Value, "true", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Value, "1", StringComparison.OrdinalIgnoreCase))
                    {
                        builder.Append("(1)");
                        return;
                    }
                    builder.Append("(0)");
                    return;
                // Text-like types become single-quoted literals with embedded quotes doubled, e.g.
                // it's becomes 'it''s'.
                case "ansi_string":
                case "ansi_string_ptr":
                case "callstack":
                case "char":
                case "guid":
                case "guid_ptr":
                case "filetime":
                case "sos_context":
                    builder.Append('\'');
                    AppendEscaped(Value, '\'', builder);
                    builder.Append('\'');
                    return;
                // A blank or whitespace value gives a bare 0x; a value already starting with 0x or
                // 0X is written as is; otherwise 0x is prefixed, so "ff" becomes 0xff. The digits
                // are not checked.
                case "binary_data":
                    if (string.IsNullOrWhiteSpace(Value))
                    {
                        builder.Append("0x");
                        return;
                    }
                    if (Value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        builder.Append(Value);
                        return;
                    }
                    builder.Append("0x").Append(Value);
                    return;
                // Same as the quoted case but with the N prefix, so it's becomes N'it''s'.
                case "unicode_string":
                case "unicode_string_ptr":
                case "wchar":
                case "xml":
                    builder.Append("N'");
                    AppendEscaped(Value, '\'', builder);
                    builder.Append('\'');
                    return;
                // Numeric types and any unlisted type name end in the default branch and are
                // wrapped in parentheses unchecked, e.g. "42" becomes (42) and a null value gives
                // ().
                case "activity_id":
                case "activity_id_xfer":
                case "cpu_cycle":
                case "float32":
                case "float64":
                case "int8":
                case "int16":
                case "int32":
                case "int64":
                case "uint8":
                case "uint16":
                case "uint32":
                case "uint64":
                case "ptr":
                default:
                    builder.Append('(').Append(Value).Append(')');
                    return;
            }
        }
    }

    /// <summary>
    /// A comparison, built from XML, from a reader row or from a name and description. Its Type,
    /// when set, limits which sources it may compare, and AppendExpression writes it in infix or
    /// call form.
    /// </summary>
    [DebuggerDisplay("{PackageName}.{Name}")]
    internal class Comparator
    {
        private string moduleId;
        private string packageName;
        private string name;
        private EventTypeInfo type;
        private string description;
        private bool isModuleQualified;

        /// <summary>
        /// The name is required. The module id qualifies the rendered call only when XML gives a
        /// non-empty one, and a missing Type leaves Type null, so the comparator accepts any
        /// source.
        /// </summary>
        internal Comparator(XmlPredicateComparator data)
        {
            Devart.Guard.ArgumentNotNull(data, "data");
            Devart.Guard.ArgumentNotNullOrEmpty(data.Name, "data.Name");
            Name = data.Name;
            PackageName = data.PackageName;
            if (!string.IsNullOrEmpty(data.ModuleId))
            {
                ModuleId = data.ModuleId;
                IsModuleQualified = true;
            }
            if (data.Type == null)
                return;
            Type = new EventTypeInfo(data.Type);
        }

        /// <summary>
        /// Reads module_guid, package, name and description from the current row and builds the
        /// type from the same row; IsModuleQualified starts false, so the call renders without the
        /// module prefix unless it is set later.
        /// </summary>
        internal Comparator(SqlDataReader reader)
        {
            ModuleId = reader.GetString("module_guid");
            PackageName = reader.GetString("package");
            Name = reader.GetString("name");
            Description = reader.GetString("description");
            Type = new EventTypeInfo(reader);
        }

        /// <summary>
        /// Leaves PackageName and Type null, so this comparator renders in infix form and accepts
        /// any source.
        /// </summary>
        internal Comparator(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string ModuleId
        {
            get
            {
                return moduleId;
            }
            private set
            {
                moduleId = value;
            }
        }

        public string PackageName
        {
            get
            {
                return packageName;
            }
            private set
            {
                packageName = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            private set
            {
                name = value;
            }
        }

        public EventTypeInfo Type
        {
            get
            {
                return type;
            }
            private set
            {
                type = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            private set
            {
                description = value;
            }
        }

        /// <summary>
        /// The package name; the duplicate check and the rebinding of filter rows compare it.
        /// </summary>
        public string GetPackageName()
        {
            return PackageName;
        }

        /// <summary>
        /// Set when another item has the same name in another package, so the package is shown too.
        /// </summary>
        public bool ShowPackName { get; set; }

        /// <summary>
        /// Decides whether rendering puts "[ModuleId]." before the call; it has a setter, so the
        /// qualification can change after construction.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool IsModuleQualified
        {
            get
            {
                return isModuleQualified;
            }
            set
            {
                isModuleQualified = value;
            }
        }

        /// <summary>
        /// With no package the result is infix: left, Name and right separated by single spaces,
        /// e.g. for a name op, "x op (5)". Otherwise it is call form, "[m].pkg.name(left,right)"
        /// with no space after the comma, and the module prefix appears only when qualified.
        /// </summary>
        internal void AppendExpression(StringBuilder builder, IPredicateDeclaration left, IPredicateDeclaration right)
        {
            if (PackageName == null)
            {
                left.ToString(builder);
                builder.Append(' ').Append(Name).Append(' ');
                right.ToString(builder);
            }
            else
            {
                if (IsModuleQualified)
                    builder.Append('[').Append(ModuleId).Append(']').Append('.');
                builder.Append(PackageName).Append('.').Append(Name).Append('(');
                left.ToString(builder);
                builder.Append(',');
                right.ToString(builder);
                builder.Append(')');
            }
        }
    }

    /// <summary>
    /// A named operand built from XML or a reader row; it renders as its qualified name, and its
    /// Type types the values compared with it.
    /// </summary>
    [DebuggerDisplay("{PackageName}.{Name}")]
    internal class PredicateSource : IPredicateDeclaration
    {
        private string moduleId;
        private string packageName;
        private string name;
        private EventTypeInfo type;
        private string description;
        private bool isModuleQualified;

        /// <summary>
        /// Name and package are required, and sources from XML are always marked module-qualified.
        /// </summary>
        internal PredicateSource(XmlPredicateSource data)
        {
            Devart.Guard.ArgumentNotNull(data, "data");
            Devart.Guard.ArgumentNotNullOrEmpty(data.Name, "data.Name");
            Devart.Guard.ArgumentNotNullOrEmpty(data.PackageName, "data.PackageName");
            Name = data.Name;
            ModuleId = data.ModuleId;
            PackageName = data.PackageName;
            Type = new EventTypeInfo(data.Type);
            IsModuleQualified = true;
        }

        /// <summary>
        /// Reads the same columns as the Comparator reader constructor; IsModuleQualified stays
        /// false, so these sources render as package.name.
        /// </summary>
        internal PredicateSource(SqlDataReader reader)
        {
            ModuleId = reader.GetString("module_guid");
            PackageName = reader.GetString("package");
            Name = reader.GetString("name");
            Description = reader.GetString("description");
            Type = new EventTypeInfo(reader);
        }

        public string ModuleId
        {
            get
            {
                return moduleId;
            }
            private set
            {
                moduleId = value;
            }
        }

        public string PackageName
        {
            get
            {
                return packageName;
            }
            private set
            {
                packageName = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            private set
            {
                name = value;
            }
        }

        public EventTypeInfo Type
        {
            get
            {
                return type;
            }
            private set
            {
                type = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            private set
            {
                description = value;
            }
        }

        /// <summary>
        /// The package name; the duplicate check and the rebinding of filter rows compare it.
        /// </summary>
        public string GetPackageName()
        {
            return PackageName;
        }

        /// <summary>
        /// Set when another item has the same name in another package, so the package is shown too.
        /// </summary>
        public bool ShowPackName { get; set; }

        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool IsModuleQualified
        {
            get
            {
                return isModuleQualified;
            }
            set
            {
                isModuleQualified = value;
            }
        }

        /// <summary>
        /// Writes "[module].package.name" when qualified, else "package.name".
        /// </summary>
        void IPredicateDeclaration.ToString(StringBuilder builder)
        {
            if (IsModuleQualified)
                builder.Append('[').Append(ModuleId).Append(']').Append('.');
            builder.Append(PackageName).Append('.').Append(Name);
        }
    }

    internal class ConnectionXmlHelper
    {
        /// <summary>
        /// Wraps whatever ConnectionSerializer writes in a connection element; ReadConnection is
        /// its counterpart and leaves consuming that element to ConnectionSerializer.ReadXml.
        /// </summary>
        public static void WriteConnection(XmlWriter writer, ConnectionSerializer connection)
        {
            writer.WriteStartElement("connection");
            connection.WriteXml(writer);
            writer.WriteEndElement();
        }

        public static ConnectionSerializer ReadConnection(XmlReader reader)
        {
            var connection = new ConnectionSerializer();
            connection.ReadXml(reader);
            return connection;
        }

        /// <summary>
        /// Finds the first connection element anywhere below the root, takes only its "string"
        /// attribute and builds the model through the builder resolved from the SQL provider's
        /// service container; returns null when no such element exists.
        /// </summary>
        public static ConnectionSerializer ReadLegacyConnection(XmlReader reader)
        {
            ConnectionSerializer connection = null;
            reader.MoveToContent();
            if (reader.ReadToDescendant("connection"))
            {
                var connectionString = reader.GetAttribute("string");
                var builder = ServiceManager.GetContainer(Devart.SytaTor.Constants.SqlProviderId).Resolve<IConnectionModelBuilder>();
                builder.SetConnectionString(connectionString);
                connection = new ConnectionSerializer(builder.Build());
            }
            return connection;
        }
    }

    /// <summary>
    /// One shared instance, so the XmlSerializer for XmlProfilerDocument is built once and reused
    /// for every save and load.
    /// </summary>
    internal class ProfilerDocumentSerializer
    {
        private XmlSerializer serializer;
        private static ProfilerDocumentSerializer instance;

        private ProfilerDocumentSerializer()
        {
            serializer = new XmlSerializer(typeof(XmlProfilerDocument));
        }

        /// <summary>
        /// Created on first access.
        /// </summary>
        public static ProfilerDocumentSerializer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProfilerDocumentSerializer();
                }
                return instance;
            }
        }

        /// <summary>
        /// Writes two comments, a SerializationModel root with Version 1.0, the connection element,
        /// then the document. The empty prefix and namespace pair stops XmlSerializer from adding
        /// xsi and xsd namespace declarations to the document element.
        /// </summary>
        public void Save(Stream stream, XmlProfilerDocument document)
        {
            using (XmlWriter writer = XmlWriter.Create(stream, CreateWriterSettings()))
            {
                writer.WriteStartDocument();
                writer.WriteComment(" Devart (www.devart.example),  Server events profiler file ");
                writer.WriteComment(" Modifying this generated file will probably render it invalid ");
                writer.WriteStartElement("SerializationModel");
                writer.WriteAttributeString("Version", "1.0");
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);
                ConnectionXmlHelper.WriteConnection(writer, document.ConnectionModel);
                serializer.Serialize(writer, document, namespaces);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
            }
        }

        /// <summary>
        /// The first Read must land on the root element. Save omits the XML declaration, so it
        /// does, but a file that starts with a declaration leaves the version empty and takes the
        /// legacy path.
        /// </summary>
        public XmlProfilerDocument Load(Stream stream)
        {
            XmlProfilerDocument document = null;
            string strVersion = string.Empty;
            ConnectionSerializer connection = null;
            using (XmlReader reader = XmlReader.Create(stream, CreateReaderSettings()))
            {
                reader.Read();
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "SerializationModel")
                {
                    strVersion = reader.GetAttribute("Version");
                }
                // Each branch must move the reader forward or the loop repeats: Deserialize
                // consumes the document element, and ReadConnection relies on
                // ConnectionSerializer.ReadXml to consume the connection element.
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "connection")
                    {
                        connection = ConnectionXmlHelper.ReadConnection(reader);
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "document")
                    {
                        document = (XmlProfilerDocument)serializer.Deserialize(reader);
                        // A missing Version marks the older layout. The connection is then read
                        // again from the start of the stream with a second reader, so the stream
                        // must be seekable, and a connection found earlier is replaced, by null if
                        // no connection element exists.
                        if (string.IsNullOrEmpty(strVersion))
                        {
                            stream.Position = 0L;
                            using (XmlReader legacyReader = XmlReader.Create(stream, CreateReaderSettings()))
                                connection = ConnectionXmlHelper.ReadLegacyConnection(legacyReader);
                        }
                    }
                    else
                    {
                        reader.Read();
                    }
                }
            }
            // Version and connection are attached after reading, so the loaded document carries
            // both, with an empty version for legacy files.
            document.Version = strVersion;
            document.ConnectionModel = connection;
            return document;
        }

        /// <summary>
        /// Ignoring comments skips the two header comments that Save writes, and ignoring
        /// whitespace skips the indentation, so Load's element checks meet elements directly.
        /// </summary>
        private static XmlReaderSettings CreateReaderSettings()
        {
            return new XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                ConformanceLevel = ConformanceLevel.Document
            };
        }

        /// <summary>
        /// No declaration is written, which keeps the root as the first node Load reads; Indent
        /// adds the whitespace that the reader settings then ignore.
        /// </summary>
        private static XmlWriterSettings CreateWriterSettings()
        {
            return new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                Indent = true,
                ConformanceLevel = ConformanceLevel.Document
            };
        }
    }

    /// <summary>
    /// A settable record of a name, package, module id, value, display text and event type; it does
    /// no checks of its own.
    /// </summary>
    [DebuggerDisplay("{Package}.{Name}")]
    internal class PackageMapValue
    {
        private string name;
        private string package;
        private string moduleId;
        private string value;
        private string text;
        private EventTypeInfo source;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Package
        {
            get
            {
                return package;
            }
            set
            {
                package = value;
            }
        }

        public string ModuleId
        {
            get
            {
                return moduleId;
            }
            set
            {
                moduleId = value;
            }
        }

        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        public EventTypeInfo Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
            }
        }
    }
}
