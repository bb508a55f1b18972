// Stand-in for MonoGame's content pipeline (Microsoft.Xna.Framework.Content): a sprite font is read
// from its source description (Name.spritefont: font name and size) under the root folder beside
// the program, instead of a compiled .xnb file.
using System;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content;

public class ContentLoadException : Exception
{
    public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
}

public class ContentManager
{
    public string RootDirectory { get; set; } = "";

    public T Load<T>(string assetName)
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory, assetName + ".spritefont");
        var description = new XmlDocument();
        try
        {
            description.Load(path);
        }
        catch (Exception e)
        {
            throw new ContentLoadException("The content file was not found: " + path, e);
        }
        string fontName = description.GetElementsByTagName("FontName")[0].InnerText;
        float size = float.Parse(description.GetElementsByTagName("Size")[0].InnerText, System.Globalization.CultureInfo.InvariantCulture);
        return (T)(object)new SpriteFont(new System.Drawing.Font(fontName, size));
    }
}
