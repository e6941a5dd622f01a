/// <summary>
/// Holds a label with a pixel width and height; the default constructor leaves the label empty and
/// both sizes zero.
/// </summary>
public class TagResolution
{
    public string m_szDesc;
    public int m_width;
    public int m_height;

    public TagResolution()
    {
        m_szDesc = "";
        m_width = 0;
        m_height = 0;
    }

    public TagResolution(string szDesc, int width, int height)
    {
        m_szDesc = szDesc;
        m_width = width;
        m_height = height;
    }
}
