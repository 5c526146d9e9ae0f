namespace Brabefen.Cloud.Core.Server.Storage
{
}
