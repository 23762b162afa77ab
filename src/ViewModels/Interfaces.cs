/*
 * Extends IRHControl with an InitForm method that implementing controls must provide.
 */
using RetailHero.POS.Core.Shared.BaseClasses;

namespace ValleRio.ViewModels
{
    public interface IElriRiaRMHControl : IRHControl
    {
        void InitForm();
    }
}
