// Stand-in for Revit's API (RevitAPI.dll): Autodesk.Revit.Creation.Application, the factory of
// API objects (category sets, bindings, geometry options).
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
    /// <summary>Makes API objects that are not elements.</summary>
    public class Application
    {
        internal Application()
        {
        }

        public CategorySet NewCategorySet()
        {
            return new CategorySet();
        }

        public InstanceBinding NewInstanceBinding(CategorySet categorySet)
        {
            return new InstanceBinding(categorySet);
        }

        public TypeBinding NewTypeBinding(CategorySet categorySet)
        {
            return new TypeBinding(categorySet);
        }

        public Options NewGeometryOptions()
        {
            return new Options();
        }
    }
}
