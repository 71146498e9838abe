-- Delinquency to-do list: accounts, each scheme's ordered milestones, and the delinquencies.
CREATE TABLE IF NOT EXISTS Account (
    AccountKey INTEGER PRIMARY KEY,
    AccountNumber TEXT NOT NULL UNIQUE,
    BillType TEXT,
    Class TEXT,
    Cycle TEXT,
    Route TEXT,
    ServiceAddress TEXT
);

CREATE TABLE IF NOT EXISTS DelinquencyMilestone (
    Scheme TEXT NOT NULL,
    Sequence INTEGER NOT NULL,
    Milestone TEXT NOT NULL,
    PRIMARY KEY (Scheme, Sequence),
    UNIQUE (Scheme, Milestone)
);

CREATE TABLE IF NOT EXISTS AccountDelinquency (
    AccountDelinquencyKey INTEGER PRIMARY KEY,
    AccountKey INTEGER NOT NULL REFERENCES Account (AccountKey),
    Scheme TEXT NOT NULL,
    Milestone TEXT NOT NULL,
    DueDate TEXT,
    Hold TEXT NOT NULL DEFAULT 'N' CHECK (Hold IN ('Y', 'N')),
    Balance NUMERIC NOT NULL DEFAULT 0,
    AssignedTo TEXT,
    Supervisor TEXT,
    Responsible TEXT,
    FOREIGN KEY (Scheme, Milestone) REFERENCES DelinquencyMilestone (Scheme, Milestone)
);
