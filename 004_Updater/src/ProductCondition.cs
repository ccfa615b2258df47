/*
 * Decides a condition from whether a product with the configured GUID is installed and what its
 * version comparison reports. The product is looked up in UpdaterCore's installed list. When the
 * product, its version number or its versioning support is absent, the result falls back to
 * TrueIfMissing.
 */
using System;
using System.Linq;

namespace Updater
{
    using Product = Model.ProductManager.Product;

    public class ProductCondition : ICondition
    {
        private string name;
        private Guid productGuid;
        private bool trueIfMissing;

        public ProductCondition()
        {
        }

        public override string Name { get => name; set => name = value; }

        internal override bool CurrentResult
        {
            get
            {
                // SingleOrDefault gives null when nothing matches, but throws if two installed
                // products share this GUID.
                Product foundProduct = UpdaterCore.GetInstalledProducts().SingleOrDefault(p => p.ProductGUID == ProductGUID);
                if (foundProduct == null)
                {
                    return TrueIfMissing;
                }

                // Let's see if a version number exists
                Product.ProductVersion foundVersion = foundProduct.GetProductVersionNumber();
                if (foundVersion == null)
                {
                    return TrueIfMissing;
                }

                // Let's see if we can compare
                if (!foundProduct.SupportsVersioning)
                {
                    return TrueIfMissing;
                }

                // return the comparison between the version found to the required
                return foundVersion.CompareToVersion();
            }
        }

        public Guid ProductGUID { get => productGuid; set => productGuid = value; }
        /// <summary>
        /// Defaults to false, so an unconfigured condition fails whenever the product cannot be
        /// checked.
        /// </summary>
        public bool TrueIfMissing { get => trueIfMissing; set => trueIfMissing = value; }
    }
}
