/*
 * Finds Revit parameters by name or built-in id and creates shared-parameter bindings. Lookups
 * check the family type first and then the instance. The category variants inspect only the first
 * FamilyInstance found in that category. Both create methods briefly point the application's
 * shared-parameter file setting at MivoDor_SP.txt in a MivoDor folder under the user's Personal
 * folder. They then match a definition by name and set the previous file name back before
 * returning. CreateParameter ends by reading the new parameter back through FindFirstParameter.
 */
using System;
using System.Linq;
using System.IO;

using Autodesk.Revit.DB;

namespace MivoDor.Datas
{
    public class ParametersMgr
    {
        // name of the shared parameters file
        public const string sSharedParameterFileName = "MivoDor_SP.txt";

        /// <summary>
        /// A type parameter wins over an instance parameter with the same name. The result is null
        /// when neither has it.
        /// </summary>
        public static Parameter FindParameter(Document doc, string parameterName, FamilyInstance familyInstance)
        {
            FamilySymbol familySymbol = familyInstance.Symbol;
            if ((familySymbol != null) && (familySymbol.Parameters != null))
            {
                foreach (Parameter param in familySymbol.Parameters)
                {
                    if (param.Definition.Name == parameterName)
                    {
                        return param;
                    }
                }
            }
            if (familyInstance.Parameters != null)
            {
                foreach (Parameter param in familyInstance.Parameters)
                {
                    if (param.Definition.Name == parameterName)
                    {
                        return param;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same order as the name lookup: the type's built-in parameter first, then the instance's.
        /// </summary>
        public static Parameter FindParameter(Document doc, BuiltInParameter bp, FamilyInstance familyInstance)
        {
            FamilySymbol familySymbol = familyInstance.Symbol;
            if (familySymbol != null)
            {
                Parameter param = familySymbol.get_Parameter(bp);
                if (param != null)
                {
                    return param;
                }
            }
            // The instance's get_Parameter result is returned as is, null included.
            return familyInstance.get_Parameter(bp);
        }

        /// <summary>
        /// Only the first FamilyInstance in the category is searched. If it lacks the parameter,
        /// the result is null even when later instances have it. Non-FamilyInstance elements are
        /// skipped, and an empty category gives null.
        /// </summary>
        public static Parameter FindFirstParameter(Document doc, BuiltInCategory category, string parameterName)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc)
                        .OfCategory(category);

            foreach (Element element in collector)
            {
                if (element is FamilyInstance)
                {
                    return FindParameter(doc, parameterName, element as FamilyInstance);
                }
            }
            return null;
        }

        public static Parameter FindFirstParameter(Document doc, BuiltInCategory category, BuiltInParameter bp)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc)
                        .OfCategory(category);

            foreach (Element element in collector)
            {
                if (element is FamilyInstance)
                {
                    return FindParameter(doc, bp, element as FamilyInstance);
                }
            }
            return null;
        }

        /// <summary>
        /// Needs a family document, since it adds through FamilyManager. The shared-parameter file
        /// setting is application-wide, so the old name is saved here and restored on each shown
        /// return and on the missing-file throw.
        /// </summary>
        public static FamilyParameter CreateFamilyParameter(Document familyDoc, BuiltInParameterGroup grp, string parameterName, bool isInstanceParameter)
        {
            string oldParamFile = familyDoc.Application.SharedParametersFilename;

            // open parameters file and search
            string paramFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MivoDor", sSharedParameterFileName);
            familyDoc.Application.SharedParametersFilename = paramFileName;
            DefinitionFile definitionFile = familyDoc.Application.OpenSharedParameterFile();
            // A missing or unreadable file throws, once the previous file name is restored.
            if (definitionFile == null)
            {
                familyDoc.Application.SharedParametersFilename = oldParamFile;
                throw new Exception("Cannot open shared parameter file " + paramFileName);
            }
            // Groups and their definitions are searched in order. The first definition whose name
            // matches is added, and the method returns at once. With no match, the result is null.
            foreach (DefinitionGroup dg in definitionFile.Groups)
            {
                foreach (ExternalDefinition definition in dg.Definitions)
                {
                    if (definition.Name == parameterName)
                    {
                        FamilyParameter familyParameter = familyDoc.FamilyManager.AddParameter(definition, grp, isInstanceParameter);
                        familyDoc.Application.SharedParametersFilename = oldParamFile;
                        return familyParameter;
                    }
                }
            }
            // restore old parameters
            familyDoc.Application.SharedParametersFilename = oldParamFile;
            return null;
        }


        /// <summary>
        /// Binds a shared parameter to the given category as an instance or type parameter, without
        /// dropping categories it is already bound to.
        /// </summary>
        public static Parameter CreateParameter(Document doc, BuiltInCategory category, string parameterName, bool isInstanceParameter)
        {
            string oldParamFile = doc.Application.SharedParametersFilename;

            // open parameters file and search
            string paramFileName = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MivoDor", sSharedParameterFileName);
            doc.Application.SharedParametersFilename = paramFileName;
            DefinitionFile definitionFile = doc.Application.OpenSharedParameterFile();
            if (definitionFile == null)
            {
                doc.Application.SharedParametersFilename = oldParamFile;
                throw new Exception("Cannot open shared parameter file " + paramFileName);
            }
            foreach (DefinitionGroup dg in definitionFile.Groups)
            {
                foreach (ExternalDefinition definition in dg.Definitions)
                {
                    if (definition.Name == parameterName)
                    {
                        // Define a category set in which the category to host a shared parameter is included
                        CategorySet categorySet = doc.Application.Create.NewCategorySet();
                        // The new category set starts with the requested category.
                        Category param_category = doc.Settings.Categories.get_Item(category);
                        categorySet.Insert(param_category);

                        BindingMap bindMap = doc.ParameterBindings;

                        // Categories of an existing binding are merged in. Example: a definition
                        // already bound to columns and called with framing ends up bound to both.
                        if (bindMap.Contains(definition))
                        {
                            ElementBinding binding = (ElementBinding)bindMap.get_Item(definition);
                            if (binding != null)
                            {
                                foreach (Category cat in binding.Categories)
                                {
                                    categorySet.Insert(cat);
                                }
                            }
                        }

                        Binding bind = null;
                        if (isInstanceParameter)
                        {
                            bind = doc.Application.Create.NewInstanceBinding(categorySet);
                        }
                        else
                        {
                            bind = doc.Application.Create.NewTypeBinding(categorySet);
                        }

                        // A new definition is inserted, and an existing one is re-inserted to
                        // replace its binding with the merged set. Both place it in the data
                        // group. The loops do not stop after a match, so every matching definition
                        // in any group is bound.
                        if (!bindMap.Contains(definition))
                        {
                            bindMap.Insert(definition, bind, BuiltInParameterGroup.PG_DATA);
                        }
                        else
                        {
                            bindMap.ReInsert(definition, bind, BuiltInParameterGroup.PG_DATA);
                        }

                    }
                }
            }

            // restore old parameters
            doc.Application.SharedParametersFilename = oldParamFile;

            // find first parameter with got name
            return FindFirstParameter(doc, category, parameterName);
        }

    }

}
