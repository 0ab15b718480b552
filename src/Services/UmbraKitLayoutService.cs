/*
 * Resolves a Razor layout path. It uses "<identifier>.cshtml" under the given folder when the view
 * engine finds it, otherwise "Default.cshtml" in the same folder, returned without checking that
 * it exists.
 */
using Microsoft.AspNetCore.Mvc.ViewEngines;

namespace UmbraKit.Core.Services;

public class UmbraKitLayoutService : IUmbraKitLayoutService
{
    private readonly ICompositeViewEngine _compositeViewEngine;
    
    public UmbraKitLayoutService(
        ICompositeViewEngine compositeViewEngine)
    {
        _compositeViewEngine = compositeViewEngine;
    }
    
    public string GetLayout(string path, string identifier)
    {
        var layoutName = identifier + ".cshtml";
        var layoutPath = Path.Combine(path, layoutName);
        var viewResult = _compositeViewEngine.GetView(string.Empty, layoutPath, false);

        if (viewResult.Success)
        {
            return layoutPath;
        }

        layoutName = "Default.cshtml";
        layoutPath = Path.Combine(path, layoutName);

        return layoutPath;
    }
}
