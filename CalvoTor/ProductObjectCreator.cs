/*
 * Keeps one process-wide product Type set by SetProductType and builds a fresh ProductCode from it
 * on each CreateProductInstance call, throwing if no type was set.
 */
using System;
using System.Linq;

namespace CalvoTor
{
    public static class ProductObjectCreator
    {
        private static Type Product = null;

        public static void SetProductType(Type type)
        {
            Product = type;
        }

        public static ProductCode CreateProductInstance()
        {
            ProductCode product = null;

            // Activator needs a parameterless constructor, and the cast throws if the type does
            // not derive from ProductCode.
            if (Product != null)
                product = (ProductCode)Activator.CreateInstance(Product);
            else
                ThrowException("Product", "SetProductType(typeof(Product));");

            return product;
        }

        private static void ThrowException(string type, string example)
        {
            throw new Exception("Type not defined for: " + type
                + "\nA type derived from CalvoTor.Product must be defined at runtime to be used in decoding."
                + "\nExample: ProductObjectCreator." + example);
        }
    }
}
