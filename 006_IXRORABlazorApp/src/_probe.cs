global using Blazicons.FontAwesome;
