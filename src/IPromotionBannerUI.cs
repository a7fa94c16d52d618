/*
 * Promotion banner that takes a promotion state and exposes a Closed event.
 */
using System;

namespace aldetor
{
    public interface IPromotionBannerUI
    {
        event Action Closed;
        void SetPromotionState(PromotionManager.PromotionState _state);
    }
}
