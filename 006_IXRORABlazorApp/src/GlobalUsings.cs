// The components written in C# still need the icon namespace that Razor files get from _Imports.razor.
global using Blazicons.FontAwesome;
