// Stand-in for Brarovo.CashServer.Data: the Cash Server's entity bases, their markers and the menu entities
// (products, categories, cooking places) the plugins read.
using System;
using System.Collections.Generic;
using Brarovo.Data;
using Brarovo.Framework.Common.XmlSerialization.DeserializationContexts;

namespace Brarovo.CashServer.Data
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServerRootEntityAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FrontRootEntityAttribute : Attribute
    {
    }

    public abstract class ServerEntity
    {
        protected ServerEntity()
        {
        }

        protected ServerEntity(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; protected set; }

        public bool Deleted { get; set; }

        protected void ReadPersistedEntityFields(PersistedEntity source)
        {
            Id = source.Id;
            Deleted = source.Deleted;
        }
    }

    public abstract class FrontEntity
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public interface IRmsAssignable<in T>
    {
        void ConvertFrom(T source, IDeserializationContext cache);
    }

    public interface IProductCategory
    {
        Guid Id { get; }

        string Name { get; }
    }

    public sealed class ProductCategory : ServerEntity, IProductCategory
    {
        public ProductCategory(Guid id, string name) : base(id)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public sealed class RestaurantSection : ServerEntity
    {
        public RestaurantSection(Guid id, string name) : base(id)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public sealed class CookingPlace : ServerEntity
    {
    }

    public sealed class CookingPlaceType : ServerEntity
    {
        public CookingPlaceType(Guid id, string name) : base(id)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public (CookingPlace, IList<CookingPlace>) GetCookingPlace(RestaurantSection section, Product dish)
        {
            return (null, new List<CookingPlace>());
        }
    }

    public sealed class Product : ServerEntity
    {
        public Product(Guid id, string name, decimal salePrice, CookingPlaceType cookingPlaceType, IProductCategory category) : base(id)
        {
            Name = name;
            SalePrice = salePrice;
            CookingPlaceType = cookingPlaceType;
            Category = category;
        }

        public string Name { get; private set; }

        public decimal SalePrice { get; set; }

        public CookingPlaceType CookingPlaceType { get; private set; }

        public IProductCategory Category { get; private set; }
    }
}
