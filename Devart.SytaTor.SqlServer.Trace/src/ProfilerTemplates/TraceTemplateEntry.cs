/*
 * Wraps a profiler template so it can be listed and queried. Name, group and description are
 * copied once at construction, and ToString returns the name. The implicit operator gives back the
 * wrapped template. The Has* checks read the template's session and columns each time they are
 * called.
 */
using System.Linq;
using Devart.SytaTor.SqlServer.Trace.Template;
namespace ProfilerTemplates
{
    internal class TraceTemplateEntry
    {
        private ProfilerTemplate template;
        private string name;
        private string groupName;
        private string description;

        public TraceTemplateEntry(ProfilerTemplate template)
        {
            Devart.Guard.ArgumentNotNull(template, "template");
            this.template = template;
            // These copies are taken once, so a later change to the template's name, group or
            // description is not reflected here.
            this.Name = template.Name;
            this.SetGroupName(template.GroupName);
            this.Description = template.Description;
        }

        /// <summary>
        /// A null entry converts to a null template instead of throwing on the field access.
        /// </summary>
        public static implicit operator ProfilerTemplate (TraceTemplateEntry wrapper)
        {
            if (wrapper == null)
            {
                return null;
            }

            return wrapper.template;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            private set
            {
                this.name = value;
            }
        }

        public string GetGroupName()
        {
            return this.groupName;
        }

        private void SetGroupName(string value)
        {
            this.groupName = value;
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            private set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Unlike the name fields, the server version is read from the template on every call.
        /// </summary>
        public int GetServerVersionNumber()
        {
            return this.template.ServerVersion;
        }

        public override string ToString()
        {
            return this.Name;
        }

        internal bool HasEvents()
        {
            return this.template.Session.Events.Count > 0;
        }

        internal bool HasActions()
        {
            return this.template.Session.Actions.Count > 0;
        }

        internal bool HasFilters()
        {
            // An event with null or empty predicates counts as unfiltered. For example, of two
            // events, one with null Predicates and one with a single predicate, the result is
            // true.
            return this.template.Session.Events.Any(evt => evt.Predicates != null && evt.Predicates.Count > 0);
        }

        internal bool HasColumns()
        {
            return this.template.Columns.Count > 0;
        }
    }
}
