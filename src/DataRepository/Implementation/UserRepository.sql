CREATE TABLE IF NOT EXISTS UserLogin (
    Login TEXT PRIMARY KEY,
    Password TEXT NOT NULL,
    ResetKey TEXT
);

CREATE TABLE IF NOT EXISTS Contact (
    ContactID INTEGER PRIMARY KEY,
    Login TEXT NOT NULL REFERENCES UserLogin (Login),
    CompanyReference TEXT NOT NULL,
    ContactReference TEXT NOT NULL,
    FirstName TEXT,
    LastName TEXT,
    IsActive INTEGER NOT NULL DEFAULT 1,
    ActivityBy TEXT,
    ActivityFrom TEXT,
    UNIQUE (Login, CompanyReference)
);

CREATE TABLE IF NOT EXISTS ApiLog (
    LogID INTEGER PRIMARY KEY,
    Url TEXT,
    Request TEXT,
    StatusCode INTEGER,
    Response TEXT,
    LoggedOn TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP
);
