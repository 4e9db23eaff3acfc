namespace ClsService
{
    /// <summary>
    /// Reads the site's settings from the appSettings of web.config.
    /// </summary>
    public class PropertyService
    {
    }
}
