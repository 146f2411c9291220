namespace StubPlaceholder { }
