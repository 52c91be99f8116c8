// Stand-in for the outside assembly of the CCS standard schema
// (Alvovio.CCS.Business.Standards.Schema): only the members the converter calls. Standard.ToXml
// writes the whole tree the converter built; TargetType(string) reads a target type's XML.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Alvovio.CCS.Business.Standards.Interface;
using Alvovio.CCS.Business.Standards.Shared;
using Alvovio.CSM.Risk.Standards;

namespace Alvovio.CCS.Business.Standards.Schema
{
    public enum DefaultOutcome { True, False }
    public enum RollUp { All }
    public enum SelectorOperator { AND }
    public enum Operator { And }

    public class Standard
    {
        private readonly EvalObjectConnectionMode _mode;
        private TargetTypesCollection _targetTypes = new TargetTypesCollection();

        public Standard(EvalObjectConnectionMode mode)
        {
            _mode = mode;
            Policies = new List<Policy>();
        }

        public string UID { get; set; }
        public string Name { get; set; }
        public VersionInfo Version { get; set; }
        public Content Content { get; set; }
        public List<Policy> Policies { get; private set; }

        public void SetTargetTypesCollection(TargetTypesCollection targetTypes)
        {
            _targetTypes = targetTypes;
        }

        public string ToXml(bool indent)
        {
            StringBuilder text = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = true };
            using (XmlWriter w = XmlWriter.Create(text, settings))
            {
                SchemaXml.Start(w, "standard", UID, Name, Version, _mode);
                SchemaXml.Write(w, Content);
                SchemaXml.Write(w, "targettypes", _targetTypes);
                foreach (Policy policy in Policies)
                {
                    policy.Write(w);
                }
                w.WriteEndElement();
            }
            return text.ToString();
        }
    }

    public class Policy
    {
        private readonly EvalObjectConnectionMode _mode;

        public Policy(EvalObjectConnectionMode mode)
        {
            _mode = mode;
            Policies = new List<Policy>();
            Checks = new List<Check>();
        }

        public string UID { get; set; }
        public string Name { get; set; }
        public VersionInfo Version { get; set; }
        public Content Content { get; set; }
        public List<Policy> Policies { get; private set; }
        public List<Check> Checks { get; private set; }

        internal void Write(XmlWriter w)
        {
            SchemaXml.Start(w, "section", UID, Name, Version, _mode);
            SchemaXml.Write(w, Content);
            foreach (Policy policy in Policies)
            {
                policy.Write(w);
            }
            foreach (Check check in Checks)
            {
                check.Write(w);
            }
            w.WriteEndElement();
        }
    }

    public class Check
    {
        private readonly EvalObjectConnectionMode _mode;

        public Check(EvalObjectConnectionMode mode)
        {
            _mode = mode;
            Issue = new Issue();
            SourceTypes = new TargetTypesCollection();
        }

        public string Name { get; set; }
        public VersionInfo Version { get; set; }
        public string UID { get; set; }
        public Content Content { get; set; }
        public Issue Issue { get; private set; }
        public CheckCIA Confidentiality { get; set; }
        public CheckCIA Integrity { get; set; }
        public CheckCIA Availability { get; set; }
        public Authentication Authentication { get; set; }
        public AccessComplexity AccessComplexity { get; set; }
        public AccessVector AccessVector { get; set; }
        public TargetTypesCollection SourceTypes { get; set; }
        public Algorithm Algorithm { get; set; }

        internal void Write(XmlWriter w)
        {
            SchemaXml.Start(w, "check", UID, Name, Version, _mode);
            SchemaXml.Write(w, Content);
            w.WriteElementString("fix", Issue.Fix);
            w.WriteStartElement("ratings");
            w.WriteAttributeString("confidentiality", Confidentiality.ToString());
            w.WriteAttributeString("integrity", Integrity.ToString());
            w.WriteAttributeString("availability", Availability.ToString());
            w.WriteAttributeString("authentication", Authentication.ToString());
            w.WriteAttributeString("accesscomplexity", AccessComplexity.ToString());
            w.WriteAttributeString("accessvector", AccessVector.ToString());
            w.WriteEndElement();
            SchemaXml.Write(w, "sourcetypes", SourceTypes);
            if (Algorithm != null)
            {
                Algorithm.Write(w);
            }
            w.WriteEndElement();
        }
    }

    public class Issue
    {
        public string Fix { get; set; }
    }

    public class Content
    {
        public Content()
        {
            References = new List<Reference>();
        }

        public string Overview { get; set; }
        public string Description { get; set; }
        public List<Reference> References { get; private set; }
    }

    public class MosFilter
    {
        public string Entity { get; set; }
    }

    public class TargetType
    {
        public TargetType()
        {
            Mosfilter = new MosFilter();
        }

        public TargetType(string xml) : this()
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xml);
            XmlElement root = document.DocumentElement;
            UID = new Guid(root["UID"].InnerText);
            Name = root["name"].InnerText;
            if (root["mosfilter"] != null)
            {
                Mosfilter.Entity = root["mosfilter"].GetAttribute("entity");
            }
        }

        public Guid UID { get; set; }
        public string Name { get; set; }
        public MosFilter Mosfilter { get; private set; }
    }

    public class TargetTypesCollection : List<TargetType>
    {
    }

    public class Algorithm
    {
        public Algorithm()
        {
            MosEntities = new List<DataCollectionQuery>();
        }

        public string Name { get; set; }
        public string UID { get; set; }
        public VersionInfo Version { get; set; }
        public ProcedureContainer ProcedureContainer { get; set; }
        public List<DataCollectionQuery> MosEntities { get; private set; }

        internal void Write(XmlWriter w)
        {
            SchemaXml.Start(w, "algorithm", UID, Name, Version, null);
            w.WriteStartElement("procedure");
            Procedure procedure = ProcedureContainer.Procedure;
            foreach (Expression expression in procedure.Expressions)
            {
                w.WriteStartElement("expression");
                w.WriteAttributeString("name", expression.Name);
                w.WriteAttributeString("defaultoutcome", expression.DefaultOutCome.ToString());
                w.WriteAttributeString("rollup", expression.RollUp.ToString());
                SchemaXml.Write(w, "text", expression.Text.Field, expression.Text.Operator, expression.Text.Value);
                w.WriteStartElement("selector");
                w.WriteAttributeString("operator", expression.Selectors.SelectorOperator.ToString());
                foreach (FieldOperatorValue value in expression.Selectors.FieldOpValues)
                {
                    SchemaXml.Write(w, "fieldopvalue", value.Field, value.Operator, value.Value);
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
            w.WriteElementString("predicate", procedure.Predicate);
            w.WriteEndElement();
            foreach (DataCollectionQuery query in MosEntities)
            {
                w.WriteStartElement("datacollectionquery");
                w.WriteAttributeString("name", query.Name);
                foreach (Filter filter in query.FilterCollection.Filters)
                {
                    w.WriteStartElement("filter");
                    w.WriteAttributeString("operator", filter.FilterOperator.ToString());
                    foreach (DataCollectionFilterText filterText in filter.FilterText)
                    {
                        SchemaXml.Write(w, "filtertext", filterText.Field, filterText.Operator, filterText.Value);
                    }
                    w.WriteEndElement();
                }
                foreach (string field in query.Fields)
                {
                    w.WriteElementString("field", field);
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
    }

    public class ProcedureContainer
    {
        public Procedure Procedure { get; set; }
    }

    public class Procedure
    {
        public ExpressionCollection Expressions { get; set; }
        public string Predicate { get; set; }
    }

    public class ExpressionCollection : List<Expression>
    {
    }

    public class Expression
    {
        public string Name { get; set; }
        public DefaultOutcome DefaultOutCome { get; set; }
        public RollUp RollUp { get; set; }
        public FieldOperatorValue Text { get; set; }
        public Selector Selectors { get; set; }
    }

    public class FieldOperatorValue
    {
        public string Field { get; set; }
        public string Operator { get; set; }
        public string Value { get; set; }
    }

    public class Selector
    {
        public SelectorOperator SelectorOperator { get; set; }
        public List<FieldOperatorValue> FieldOpValues { get; set; }
    }

    public class DataCollectionQuery
    {
        public DataCollectionQuery()
        {
            FilterCollection = new FilterCollection();
            Fields = new List<string>();
        }

        public string Name { get; set; }
        public FilterCollection FilterCollection { get; private set; }
        public List<string> Fields { get; private set; }
    }

    public class FilterCollection
    {
        public FilterCollection()
        {
            Filters = new List<Filter>();
        }

        public List<Filter> Filters { get; private set; }
    }

    public class Filter
    {
        public Filter()
        {
            FilterText = new List<DataCollectionFilterText>();
        }

        public Operator FilterOperator { get; set; }
        public List<DataCollectionFilterText> FilterText { get; private set; }
    }

    public class DataCollectionFilterText
    {
        public string Field { get; set; }
        public string Operator { get; set; }
        public string Value { get; set; }
    }

    // Writes the parts that several schema elements share.
    internal static class SchemaXml
    {
        internal static void Start(XmlWriter w, string element, string uid, string name, VersionInfo version, EvalObjectConnectionMode? mode)
        {
            w.WriteStartElement(element);
            w.WriteAttributeString("uid", uid);
            w.WriteAttributeString("name", name);
            w.WriteAttributeString("version", version == null ? null : version.ToString());
            if (mode.HasValue)
            {
                w.WriteAttributeString("connection", mode.Value.ToString());
            }
        }

        internal static void Write(XmlWriter w, Content content)
        {
            if (content == null)
            {
                return;
            }
            w.WriteStartElement("content");
            w.WriteElementString("overview", content.Overview);
            w.WriteElementString("description", content.Description);
            foreach (Reference reference in content.References)
            {
                w.WriteStartElement("reference");
                w.WriteAttributeString("name", reference.Name);
                w.WriteAttributeString("url", reference.URL);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        internal static void Write(XmlWriter w, string element, TargetTypesCollection targetTypes)
        {
            w.WriteStartElement(element);
            foreach (TargetType targetType in targetTypes)
            {
                w.WriteStartElement("targettype");
                w.WriteAttributeString("uid", targetType.UID.ToString().ToUpperInvariant());
                w.WriteAttributeString("name", targetType.Name);
                w.WriteAttributeString("entity", targetType.Mosfilter.Entity);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        internal static void Write(XmlWriter w, string element, string field, string op, string value)
        {
            w.WriteStartElement(element);
            w.WriteAttributeString("field", field);
            w.WriteAttributeString("operator", op);
            w.WriteAttributeString("value", value);
            w.WriteEndElement();
        }
    }
}
