// Stand-in for the app's enum NetworkState: every member the hot-fix code names.
public enum NetworkState { ARServer, Bad, OutLine, Recommended, Route, online }
