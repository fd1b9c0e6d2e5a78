/*
 * Holds one provider per Mvno value and lists SIM cards.
 */
using System.Collections.Generic;
using DrariRen.Enum;
using DrariRen.Model;

namespace DrariRen.Providers
{
    public interface ISimProvider
    {
        Dictionary<Mvno, IMvnoProvider> Providers { get; set; }
        List<SimCard> GetSimList();
    }
}
