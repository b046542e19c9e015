// Stand-in for the CMS's global features: the list of its features and the two that the pages
// ask for by type.
using System.Collections.Generic;
using System.Linq;
using Volo.Abp.GlobalFeatures;

namespace Volo.CmsKit.GlobalFeatures;

public class CmsKitGlobalFeature : GlobalFeature
{
    public CmsKitGlobalFeature(string featureName)
    {
        FeatureName = featureName;
    }

    public override string FeatureName { get; }
}

public class PagesFeature : GlobalFeature
{
    public override string FeatureName => "CmsKit.Pages";
}

public class ContactFeature : GlobalFeature
{
    public override string FeatureName => "CmsKit.Contact";
}

public class GlobalCmsKitFeatures
{
    public static readonly string[] FeatureNames =
    [
        "CmsKit.Pages", "CmsKit.Blogs", "CmsKit.Comments", "CmsKit.Tags", "CmsKit.Reactions", "CmsKit.Ratings",
        "CmsKit.Menus", "CmsKit.GlobalResources", "CmsKit.Polls", "CmsKit.Newsletters", "CmsKit.Faq",
        "CmsKit.PageFeedback", "CmsKit.Contact"
    ];

    private readonly GlobalFeatureManager _featureManager;

    public GlobalCmsKitFeatures(GlobalFeatureManager featureManager)
    {
        _featureManager = featureManager;
    }

    public IEnumerable<GlobalFeature> GetFeatures() => FeatureNames.Select(name => new CmsKitGlobalFeature(name));

    public void EnableAll()
    {
        foreach (var name in FeatureNames)
        {
            _featureManager.Enable(name);
        }
    }
}

public static class GlobalModuleFeaturesDictionaryCmsKitExtensions
{
    /// <summary>
    /// Builds a new GlobalCmsKitFeatures on each call, unlike the CMS Kit extension, which adds one
    /// to the dictionary and returns it again.
    /// </summary>
    public static GlobalCmsKitFeatures CmsKit(this GlobalModuleFeaturesDictionary modules) => new(modules.FeatureManager);
}
