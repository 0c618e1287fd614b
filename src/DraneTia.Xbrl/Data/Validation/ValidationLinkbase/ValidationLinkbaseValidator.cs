/*
 * Runs the taxonomy's validation linkbase rules against an instance. For each validation, a fresh
 * XbrlXsltContext receives that validation's namespaces. For each rule, the contexts are grouped
 * by the rule's grouping role, and for each group the rule expression is evaluated on every node
 * its context-node expression selects, with the group's role-to-id dictionary placed on the shared
 * context first. Each false result becomes a message, either the rule name alone or the rule
 * message with context labels and used elements, and is added only if not already present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Xbrl.Data.Xml;
using System.Xml.Linq;
using DraneTia.Xbrl.HtmlGeneration;
using DraneTia.Xbrl.Data.Xlink;
using System.Xml.XPath;
using DraneTia.Xbrl.Data.Validation.XsltFunctions;
using DraneTia.Xbrl.Data.Validation.ValidationLinkbase;

namespace DraneTia.Xbrl.Data.Validation.ValidationLinkbase
{
    internal class ValidationLinkbaseValidator : IValidationLinkbaseValidator
    {
        #region IInstanceValidator implementatie

        /// <summary>
        /// Applies only when the taxonomy has at least one validation.
        /// </summary>
        public bool AppliesTo(InstanceDocument document)
        {
            return document.Taxonomy.ValidationList.Count > 0;
        }

        public IList<string> Validate(InstanceDocument document)
        {
            var result = new List<string>();
            var doc = document.GetDocument();
            var nav = doc.CreateNavigator();
            foreach (var validation in document.Taxonomy.ValidationList)
            {
                // A new context per validation keeps one validation's namespace prefixes from
                // carrying over into the next.
                var ctx = new XbrlXsltContext();
                foreach (var ns in validation.ValidationNamespaces)
                {
                    ctx.AddNamespace(ns.Key, ns.Value);
                }

                foreach (var rule in validation.ValidationRules)
                {
                    // Groups are rebuilt for each rule because rules may use different grouping
                    // roles. An unknown role throws ArgumentException, which is not caught here
                    // and ends the whole Validate call.
                    var groups = GetContextGroups(doc, rule.ContextGroupingRole);
                    // Both expressions are compiled once per rule and reused for every group and
                    // node. SetContext lets them resolve the prefixes registered above.
                    var contextNodesExpression = XPathExpression.Compile(rule.ContextNodes);
                    contextNodesExpression.SetContext(ctx);
                    var ruleExpression = XPathExpression.Compile(rule.Expression);
                    ruleExpression.SetContext(ctx);
                    foreach (var group in groups)
                    {
                        // The group is set before the node selection, so both the context-node
                        // expression and the rule expression are evaluated against the current
                        // group.
                        ctx.ContextGroup = group.ToDictionary();
                        foreach (XPathNavigator node in nav.Select(contextNodesExpression))
                        {
                            // Reset for each node, so the element list in a message covers only
                            // this evaluation.
                            ctx.ElementsUsed = new List<string>();
                            // The rule expression must evaluate to a boolean; any other result
                            // type makes the cast throw.
                            if (!(bool)node.Evaluate(ruleExpression))
                            {
                                var sb = new StringBuilder();
                                // With this flag set, the message is only the rule name, so after
                                // de-duplication all failures of one rule collapse into a single
                                // entry.
                                if (document.Taxonomy.DisplayValidationLinkbaseName)
                                {
                                    sb.Append(rule.Name);
                                }
                                else
                                {
                                    sb.Append(rule.Message);
                                    foreach (var kvp in ctx.ContextGroup)
                                    {
                                        // An id with no matching context, such as a null
                                        // PreviousId, prints as "null". SingleOrDefault throws if
                                        // two contexts share an id.
                                        var context = document.Contexts.SingleOrDefault(c => c.Id == kvp.Value);
                                        if (context != null)
                                        {
                                            var label = context.WriteErrorDescription(document);
                                            sb.AppendFormat("\n\t{0} = {1}", kvp.Key, label);
                                        }
                                        else
                                        {
                                            sb.AppendFormat("\n\t{0} = null", kvp.Key);
                                        }
                                    }
                                    sb.Append("\n\tElementen: ");
                                    foreach (var elementName in ctx.ElementsUsed.Distinct())
                                    {
                                        sb.AppendFormat("{0}, ", elementName);
                                    }
                                }
                                // De-duplication compares the exact text: one rule failing on two
                                // nodes in the same group with the same elements yields one
                                // message.
                                if (!result.Contains(sb.ToString()))
                                {
                                    result.Add(sb.ToString());
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Maps a grouping-role URI to its group builder and returns the groups as base-type items,
        /// in document order of the contexts that define them.
        /// </summary>
        private static List<ContextGroup> GetContextGroups(XDocument doc, string contextGroupingRole)
        {
            var result = new List<ContextGroup>();
            if (contextGroupingRole == "http://www.sbr-xbrl.org/validation/contextgrouping/movement-complete")
            {
                GetMovementCompleteGroups(doc).ForEach(el => result.Add(el));
            }
            else if (contextGroupingRole == "http://www.sbr-xbrl.org/validation/contextgrouping/duration-instant")
            {
                GetDurationInstantGroups(doc).ForEach(el => result.Add(el));
            }
            else if (contextGroupingRole == "http://www.sbr-xbrl.org/validation/contextgrouping/instant-duration")
            {
                GetInstantDurationGroups(doc).ForEach(el => result.Add(el));
            }
            else if (contextGroupingRole == "http://www.sbr-xbrl.org/validation/contextgrouping/single")
            {
                GetSingleGroups(doc).ForEach(el => result.Add(el));
            }
            else if (contextGroupingRole == "http://www.sbr-xbrl.org/validation/contextgrouping/movement-all")
            {
                GetMovementAllGroups(doc).ForEach(el => result.Add(el));
            }
            else if (contextGroupingRole == "http://www.sbr-xbrl.org/validation/contextgrouping/single-instant")
            {
                GetSingleInstantGroups(doc).ForEach(el => result.Add(el));
            }
            else if (contextGroupingRole == "http://www.sbr-xbrl.org/validation/contextgrouping/single-duration")
            {
                GetSingleDurationGroups(doc).ForEach(el => result.Add(el));
            }
            else
            {
                // Any role other than the seven listed stops evaluation with this exception.
                throw new ArgumentException(string.Format("Unkown value contextGroupingRole: '{0}'", contextGroupingRole), "contextGroupingRole");
            }
            return result;
        }

        /// <summary>
        /// Builds one group per context whose period has an instant; el.Parent.Parent climbs from
        /// the instant through the period to the context.
        /// </summary>
        private static List<SingleContextGroup> GetSingleInstantGroups(XDocument doc)
        {
            var nsxbrli = Namespaces.Xbrli;
            var result = new List<SingleContextGroup>();
            foreach (var el in doc.Descendants(nsxbrli + "context").Elements(nsxbrli + "period").Elements(nsxbrli + "instant").ToList())
            {
                XElement context = el.Parent.Parent;
                var group = new SingleContextGroup();
                group.ContextId = (string)context.Attribute("id");
                result.Add(group);
            }
            return result;
        }
        /// <summary>
        /// Builds one group per context whose period has a startDate, that is, every duration
        /// context.
        /// </summary>
        private static List<SingleContextGroup> GetSingleDurationGroups(XDocument doc)
        {
            var nsxbrli = Namespaces.Xbrli;
            var result = new List<SingleContextGroup>();
            foreach (var el in doc.Descendants(nsxbrli + "context").Elements(nsxbrli + "period").Elements(nsxbrli + "startDate").ToList())
            {
                var context = el.Parent.Parent;
                var group = new SingleContextGroup();
                group.ContextId = (string)context.Attribute("id");
                result.Add(group);
            }
            return result;
        }
        /// <summary>
        /// Builds one group per duration context, then fills in ids from the instant contexts. For
        /// a duration from 2009-01-01 to 2009-12-31, an instant of 2008-12-31 becomes PreviousId
        /// and 2009-12-31 becomes CurrentId. When several instants match, the last one in document
        /// order overwrites the earlier ones. Unmatched ids stay null, and the groups are kept.
        /// </summary>
        private static List<MovementGroup> GetMovementAllGroups(XDocument doc)
        {
            var nsxbrli = Namespaces.Xbrli;
            var result = new List<MovementGroup>();
            foreach (var el in doc.Descendants(nsxbrli + "context").Elements(nsxbrli + "period").Elements(nsxbrli + "startDate").ToList())
            {
                var context = el.Parent.Parent;
                var group = new MovementGroup();
                group.MovementId = (string)context.Attribute("id");
                group.StartDate = (System.DateTime)el;
                // Single requires exactly one endDate in the period and throws otherwise; the
                // DateTime casts throw on text that is not a valid date.
                group.EndDate = (System.DateTime)context.Elements(nsxbrli + "period").Elements(nsxbrli + "endDate").Single();
                result.Add(group);
            }
            foreach (var el in doc.Descendants(nsxbrli + "context").Elements(nsxbrli + "period").Elements(nsxbrli + "instant").ToList())
            {
                var context = el.Parent.Parent;
                var instant = (System.DateTime)el;
                foreach (var group in result.Where(grp => grp.StartDate == instant.AddDays(1)))
                {
                    group.PreviousId = (string)context.Attribute("id");
                }
                foreach (var group in result.Where(grp => grp.EndDate == instant))
                {
                    group.CurrentId = (string)context.Attribute("id");
                }
            }
            return result;
        }
        /// <summary>
        /// Builds one group per instant context and pairs it with a duration that starts the day
        /// after it: instant 2008-12-31 pairs with a duration starting 2009-01-01. The last
        /// matching duration in document order wins.
        /// </summary>
        private static List<DurationInstantGroup> GetInstantDurationGroups(XDocument doc)
        {
            var nsxbrli = Namespaces.Xbrli;
            var result = new List<DurationInstantGroup>();
            foreach (var el in doc.Descendants(nsxbrli + "context").Elements(nsxbrli + "period").Elements(nsxbrli + "instant").ToList())
            {
                var context = el.Parent.Parent;
                var group = new DurationInstantGroup();
                group.InstantId = (string)context.Attribute("id");
                group.InstantDate = (System.DateTime)el;
                result.Add(group);
            }
            foreach (var el in doc.Descendants(nsxbrli + "context").Elements(nsxbrli + "period").Elements(nsxbrli + "startDate").ToList())
            {
                var context = el.Parent.Parent;
                var startDate = (System.DateTime)el;
                foreach (var group in result.Where(grp => grp.InstantDate.AddDays(1) == startDate))
                {
                    group.DurationId = (string)context.Attribute("id");
                }
            }
            // Groups missing either id are dropped. The loop runs backwards so RemoveAt does not
            // shift the indices still to be visited.
            for (int i = result.Count - 1; i >= 0; i--)
            {
                if (string.IsNullOrEmpty(result[i].DurationId) || string.IsNullOrEmpty(result[i].InstantId))
                {
                    result.RemoveAt(i);
                }
            }
            return result;
        }
        /// <summary>
        /// Builds one group per duration context and pairs it with an instant inside its period,
        /// both ends included. For 2009-01-01 to 2009-12-31, instants of 2009-06-30 and then
        /// 2009-12-31 both match, and the later one in document order is kept. Durations with no
        /// instant inside them are removed below.
        /// </summary>
        private static List<DurationInstantGroup> GetDurationInstantGroups(XDocument doc)
        {
            var nsxbrli = Namespaces.Xbrli;
            var result = new List<DurationInstantGroup>();
            foreach (var el in doc.Descendants(nsxbrli + "context").Elements(nsxbrli + "period").Elements(nsxbrli + "startDate").ToList())
            {
                var context = el.Parent.Parent;
                var group = new DurationInstantGroup();
                group.DurationId = (string)context.Attribute("id");
                group.StartDate = (System.DateTime)el;
                group.EndDate = (System.DateTime)context.Elements(nsxbrli + "period").Elements(nsxbrli + "endDate").Single();
                result.Add(group);
            }
            foreach (var el in doc.Descendants(nsxbrli + "context").Elements(nsxbrli + "period").Elements(nsxbrli + "instant").ToList())
            {
                var context = el.Parent.Parent;
                var instant = (System.DateTime)el;
                foreach (var group in result.Where(grp => instant >= grp.StartDate && instant <= grp.EndDate))
                {
                    group.InstantId = (string)context.Attribute("id");
                }
            }
            for (int i = result.Count - 1 ; i >= 0 ; i--)
            {
                if (string.IsNullOrEmpty(result[i].DurationId) || string.IsNullOrEmpty(result[i].InstantId))
                {
                    result.RemoveAt(i);
                }
            }
            return result;
        }
        /// <summary>
        /// Builds one group per context of any period type, keyed by its id attribute.
        /// </summary>
        private static List<SingleContextGroup> GetSingleGroups(XDocument doc)
        {
            var nsxbrli = Namespaces.Xbrli;
            var result = new List<SingleContextGroup>();
            foreach (var el in doc.Descendants(nsxbrli + "context").ToList())
            {
                result.Add(new SingleContextGroup() { ContextId = (string)el.Attribute("id") });
            }
            return result;
        }
        /// <summary>
        /// Keeps only the movement-all groups that found both a previous and a current instant; a
        /// missing end instant or missing start instant drops the group.
        /// </summary>
        private static List<MovementGroup> GetMovementCompleteGroups(XDocument doc)
        {
            List<MovementGroup> groups = GetMovementAllGroups(doc);
            for (int i = groups.Count - 1 ; i >= 0 ; i--)
            {
                if (string.IsNullOrEmpty(groups[i].CurrentId) || string.IsNullOrEmpty(groups[i].PreviousId))
                {
                    groups.RemoveAt(i);
                }
            }
            return groups;
        }
        #endregion
    }
}
