// Stand-in for Brarovo.Front.Api.Data.Cheques.CashCheque: markup a plugin adds to the fiscal cheque.
using System;
using System.Xml.Linq;

namespace Brarovo.Front.Api.Data.Cheques
{
    [Serializable]
    public class CashCheque
    {
        public XElement BeforeCheque { get; set; }
    }
}
