namespace FontAwesome
{
    // Glyphs of the Font Awesome icon font (its public code points), named as the XAML uses them.
    public static class FontAwesomeIcons
    {
        public const string Car = "\uf1b9";
    }

    public static class FontAwesomeSolid
    {
        public const string Wrench = "\uf0ad";
    }
}
