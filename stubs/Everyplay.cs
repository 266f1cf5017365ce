// Stand-in for the Everyplay video-sharing SDK: its upload event, which nothing raises here since
// no video can be recorded or uploaded.
public static class Everyplay
{
    public delegate void UploadDidStartDelegate(int videoId);

#pragma warning disable CS0067
    public static event UploadDidStartDelegate UploadDidStart;
#pragma warning restore CS0067
}
