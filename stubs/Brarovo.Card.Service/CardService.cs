// Stand-in for the braratroCard card service (server side of Brarovo.Card.Presentation.IPOSService): executes the
// services of cards against the CardStore, keeps a journal of each request so that Abort undoes it, and faults with
// a CardServiceFault whose reason is in the culture the client sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using Brarovo.Card.Presentation;
using Brarovo.Card.Presentation.DTO;
using Brarovo.Framework.WcfCommon.Internationalization;

namespace Brarovo.Card.Service
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public sealed class CardService : IPOSService
    {
        private readonly CardStore store;
        private readonly Dictionary<Guid, Action> undo = new Dictionary<Guid, Action>();
        private int operationNumber;

        public CardService(CardStore store)
        {
            this.store = store;
        }

        public Accessor GetAccessor(string cardExternalId)
        {
            var card = FindCard(cardExternalId);
            return new Accessor { Number = card.Track, OwnerName = card.Owner };
        }

        public Organization GetOrganization(string organizationId)
        {
            var organization = store.Organizations.FirstOrDefault(o => o.Id == organizationId)
                ?? throw Fault("Организация не найдена: " + organizationId, "Organization not found: " + organizationId);
            return new Organization { Id = organization.Id, Name = organization.Name };
        }

        public ServiceResponse ExecuteTransactional(Guid requestId, Organization organization, Accessor accessor, string serviceId, decimal amount)
        {
            return Execute(requestId, organization, accessor, serviceId, amount);
        }

        public ServiceResponse Execute(Guid requestId, Organization organization, Accessor accessor, string serviceId, decimal amount)
        {
            GetOrganization(organization?.Id);
            var card = FindCard(accessor.Number);
            var service = card.Services.FirstOrDefault(s => s.External == serviceId || s.ExternalMapping.Contains(serviceId))
                ?? store.Catalog.FirstOrDefault(s => s.External == serviceId || s.ExternalMapping.Contains(serviceId))
                ?? throw Fault("Услуга не найдена: " + serviceId, "Service not found: " + serviceId);
            if (card.State != ActivityStatus.Active && service.Kind != ServiceKind.Activate && service.Kind != ServiceKind.Check)
                throw Fault("Карта не активна", "The card is not active");

            var oldState = card.State;
            switch (service.Kind)
            {
                case ServiceKind.Debit:
                    var debited = Account(card, service);
                    if (debited.Balance != null && debited.Balance < amount)
                        throw Fault("Недостаточно средств: " + debited.Name, "Insufficient funds: " + debited.Name);
                    Change(requestId, debited, -amount, -1);
                    break;
                case ServiceKind.Credit:
                    Change(requestId, Account(card, service), amount, 0);
                    break;
                case ServiceKind.Activate:
                    card.State = ActivityStatus.Active;
                    break;
                case ServiceKind.Deactivate:
                    card.State = ActivityStatus.Inactive;
                    break;
                case ServiceKind.Visit:
                    Change(requestId, service, 0, -1);
                    break;
            }
            if (oldState != card.State)
                Journal(requestId, () => card.State = oldState);

            return new ServiceResponse
            {
                Id = "OP-" + (++operationNumber).ToString("000000", CultureInfo.InvariantCulture),
                HostTime = DateTime.Now,
                OperationSum = amount,
                Blocks = card.Services.Where(s => s.Balance != null).Select(s => new ServiceResponseBlock
                {
                    Name = s.Name,
                    Value = s.Balance.Value,
                }).ToArray(),
            };
        }

        public void Abort(Accessor accessor, Guid requestId)
        {
            FindCard(accessor.Number);
            if (!undo.TryGetValue(requestId, out var action))
                throw Fault("Операция не найдена: " + requestId, "Operation not found: " + requestId);
            undo.Remove(requestId);
            action();
        }

        public AuthInfo RequestAuthorization(string organizationId, string cardExternalId)
        {
            GetOrganization(organizationId);
            var card = FindCard(cardExternalId);
            return new AuthInfo
            {
                AccessorNumber = card.Track,
                Name = card.Owner,
                State = card.State,
                DeactivationDate = card.DeactivationDate,
                AvailableServices = card.Services.Select(s => new ServiceInfo
                {
                    External = s.External,
                    Name = s.Name,
                    MaxLimit = s.Balance,
                    UsesLeft = s.UsesLeft,
                    ExternalMapping = s.ExternalMapping.ToArray(),
                }).ToArray(),
            };
        }

        private void Change(Guid requestId, ServiceRecord service, decimal amount, decimal uses)
        {
            if (service.UsesLeft != null && service.UsesLeft + uses < 0)
                throw Fault("Не осталось использований: " + service.Name, "No uses left: " + service.Name);
            var balanceDelta = service.Balance != null ? amount : 0;
            var usesDelta = service.UsesLeft != null ? uses : 0;
            service.Balance += balanceDelta;
            service.UsesLeft += usesDelta;
            Journal(requestId, () =>
            {
                service.Balance -= balanceDelta;
                service.UsesLeft -= usesDelta;
            });
        }

        private void Journal(Guid requestId, Action action)
        {
            undo[requestId] = undo.TryGetValue(requestId, out var previous) ? previous + action : action;
        }

        private static ServiceRecord Account(CardRecord card, ServiceRecord service)
        {
            if (service.Target == null)
                return service;
            return card.Services.FirstOrDefault(s => s.External == service.Target)
                ?? throw Fault("Услуга не найдена: " + service.Target, "Service not found: " + service.Target);
        }

        private CardRecord FindCard(string track)
        {
            return store.Cards.FirstOrDefault(c => c.Track == track)
                ?? throw Fault("Карта не найдена", "Card not found");
        }

        private static FaultException<CardServiceFault> Fault(string russian, string english)
        {
            var text = InternationalizationBehavior.GetIncomingCulture().TwoLetterISOLanguageName == "ru" ? russian : english;
            return new FaultException<CardServiceFault>(new CardServiceFault { Message = english }, new FaultReason(new FaultReasonText(text, CultureInfo.CurrentCulture)));
        }
    }
}
