namespace BackOfficeClass.Configuration
{
    // The page creates one and calls nothing on it.
    public class CCategory
    {
    }
}
