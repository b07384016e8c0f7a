/*
 * Json.NET converter that stores a Position as one string in WPF Point text form and parses that
 * string back. A null token, a non-string token or a null string all read as (0,0).
 */
namespace Evmeto.RunbookStudio.Serialization;

using Evmeto.RunbookStudio.Shared.Models;

using Newtonsoft.Json;
using System;
using System.Windows;

public sealed class PositionConverter : JsonConverter
{
    private static readonly PointConverter PointConverter = new PointConverter();

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Position);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if(reader.TokenType == JsonToken.Null)
        {
            return new Position(0, 0);
        }
        else if(reader.TokenType == JsonToken.String)
        {
            var readValue = reader.Value as string;
            if(readValue is null)
            {
                return new Position(0, 0);
            }

            // A string such as "10,20" parses to X=10, Y=20.
            var point = (Point?)PointConverter.ConvertFromString(readValue);
            return new Position
            {
                X = point?.X ?? 0,
                Y = point?.Y ?? 0,
            };
        }
        else
        {
            return new Position(0, 0);
        }
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if(value is Position position)
        {
            // Writes Position(10,20) as the string "10,20". Any other value is written as JSON
            // null, which ReadJson turns back into (0,0).
            var pointConverter = new System.Windows.PointConverter();
            var point = new Point(position.X, position.Y);
            var pointValue = pointConverter.ConvertToString(point);
            writer.WriteValue(pointValue);
        }
        else
        {
            writer.WriteNull();
        }
    }
}
