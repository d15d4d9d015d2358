// Stand-in for the braratroCard card service's database: organizations, the organization-wide service catalog and
// the cards with their services (balances, uses left); read from XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Brarovo.Card.Presentation;

namespace Brarovo.Card.Service
{
    public enum ServiceKind
    {
        Debit,
        Credit,
        Check,
        Activate,
        Deactivate,
        Visit,
    }

    public sealed class ServiceRecord
    {
        [XmlAttribute] public string External { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public ServiceKind Kind { get; set; }
        [XmlAttribute] public string Target { get; set; }
        public decimal? Balance { get; set; }
        public decimal? UsesLeft { get; set; }
        public List<string> ExternalMapping { get; set; } = new List<string>();
    }

    public sealed class CardRecord
    {
        [XmlAttribute] public string Track { get; set; }
        [XmlAttribute] public string Owner { get; set; }
        [XmlAttribute] public ActivityStatus State { get; set; }
        public DateTime? DeactivationDate { get; set; }
        public List<ServiceRecord> Services { get; set; } = new List<ServiceRecord>();
    }

    public sealed class OrganizationRecord
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
    }

    [XmlRoot("CardService")]
    public sealed class CardStore
    {
        public List<OrganizationRecord> Organizations { get; set; } = new List<OrganizationRecord>();
        public List<ServiceRecord> Catalog { get; set; } = new List<ServiceRecord>();
        public List<CardRecord> Cards { get; set; } = new List<CardRecord>();

        public static CardStore Load(string path)
        {
            using (var stream = File.OpenRead(path))
                return (CardStore)new XmlSerializer(typeof(CardStore)).Deserialize(stream);
        }
    }
}
