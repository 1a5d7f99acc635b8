/*
 * Shared helpers for commands that manage view filters by name. They find a filter element in a
 * document, test whether a view applies it, and create a single-category filter whose rule tests a
 * parameter for equality with an integer or a string. The derived command in this document looks a
 * filter up before creating one, so a second filter with the same name is not made.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MivoDor.Commands
{
    public class ViewFilterBase
    {
        #region PROTECTED METHODS

        /// <summary>
        /// FindFilter
        /// </summary>
        protected static ParameterFilterElement FindFilter(Document doc, string filterName)
        {
            // Linear scan over every filter element; returns the first exact, case-sensitive name
            // match, or null when none matches.
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            foreach (ParameterFilterElement filter in collector.OfClass(typeof(ParameterFilterElement)))
            {
                if (filter.Name == filterName)
                {
                    return filter;
                }
            }
            return null;
        }

        /// <summary>
        /// IsFilterActive
        /// </summary>
        protected static bool IsFilterActive(View view, ParameterFilterElement filter)
        {
            // Checks only whether the filter is among those applied to the view; each applied id
            // is resolved and compared, and ids that are not parameter filters are skipped.
            ICollection<ElementId> filterIds = view.GetFilters();
            foreach (ElementId id in filterIds)
            {
                ParameterFilterElement filterElemOnView = view.Document.GetElement(id) as ParameterFilterElement;
                if (filterElemOnView != null)
                {
                    if (filter.Id == filterElemOnView.Id)
                    {
                        return true;
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Create Filter by equal condition
        /// </summary>
        protected static ParameterFilterElement CreateFilterWithEqualRule(Document doc, string filterName, BuiltInCategory category, Parameter parameter, int valueFilter)
        {
            // Create rule
            FilterRule rule = ParameterFilterRuleFactory.CreateEqualsRule(parameter.Id, valueFilter);
            // Create filter
            ElementParameterFilter filter = new ElementParameterFilter(rule);

            // Categories
            List<ElementId> cats = new List<ElementId>();
            // The filter applies only to the single category passed in.
            cats.Add(new ElementId(category));

            // filter element
            ParameterFilterElement filtre = ParameterFilterElement.Create(doc, filterName, cats);
            // Creating and changing the filter element needs an open transaction on doc, which the
            // caller provides.
            filtre.SetElementFilter(filter);

            return filtre;
        }

        /// <summary>
        /// Create Filter by equal condition on string parameter
        /// </summary>
        protected static ParameterFilterElement CreateFilterWithEqualRule(Document doc, string filterName, BuiltInCategory category, Parameter parameter, string valueFilter)
        {
            // Create rule
            FilterRule rule = ParameterFilterRuleFactory.CreateEqualsRule(parameter.Id, valueFilter, true);
            // Create filter
            ElementParameterFilter filter = new ElementParameterFilter(rule);

            // Categories
            List<ElementId> cats = new List<ElementId>();
            // Here the rule compares text with case sensitivity on, so "connectedmivodor" would
            // not match "ConnectedMivoDor".
            cats.Add(new ElementId(category));

            // filter element
            ParameterFilterElement filtre = ParameterFilterElement.Create(doc, filterName, cats);
            filtre.SetElementFilter(filter);

            return filtre;
        }

        #endregion
    }
}
