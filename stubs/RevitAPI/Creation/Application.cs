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

        public InstanceBinding NewInstanceBinding()
        {
            return new InstanceBinding();
        }

        public TypeBinding NewTypeBinding(CategorySet categorySet)
        {
            return new TypeBinding(categorySet);
        }

        public TypeBinding NewTypeBinding()
        {
            return new TypeBinding();
        }

        public Options NewGeometryOptions()
        {
            return new Options();
        }

        public ElementSet NewElementSet()
        {
            return new ElementSet();
        }

        public XYZ NewXYZ(double x, double y, double z)
        {
            return new XYZ(x, y, z);
        }
    }
}
