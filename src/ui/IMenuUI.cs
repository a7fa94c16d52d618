/*
 * Menu screen contract: takes a ScreenController, shows itself with an untyped config object,
 * hides, and exposes a Close event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public interface IMenuUI
    {
        event Action Close;

        void SetScreenController(ScreenController _screenController);
        void Show(object _config);
        void Hide();
    }
}
