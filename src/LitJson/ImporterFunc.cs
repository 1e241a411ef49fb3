/*
 * Internal untyped importer that converts one input object into another.
 */
namespace LitJson
{
	internal delegate object ImporterFunc(object input);
}
