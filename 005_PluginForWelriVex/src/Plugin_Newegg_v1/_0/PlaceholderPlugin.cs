/*
 * Declares an empty class whose constructor does nothing.
 */
namespace Plugin_Newegg_v1._0
{
    public class PlaceholderPlugin
    {

        public PlaceholderPlugin()
        { 
        
        
        }
    }
}
