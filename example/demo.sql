-- Demo data: two schemes with three milestones each, five accounts, delinquencies for ann and bob.
INSERT OR IGNORE INTO DelinquencyMilestone (Scheme, Sequence, Milestone) VALUES
    ('RES', 1, 'NOTICE'), ('RES', 2, 'DOORHANG'), ('RES', 3, 'SHUTOFF'),
    ('COM', 1, 'LETTER'), ('COM', 2, 'CALL'), ('COM', 3, 'LEGAL');
INSERT OR IGNORE INTO Account (AccountKey, AccountNumber, BillType, Class, Cycle, Route, ServiceAddress) VALUES
    (1, '10-0042', 'Water', 'RES', 'C1', 'R07', '12 Elm Street'),
    (2, '10-0007', 'Water', 'RES', 'C2', 'R03', '4 Oak Avenue'),
    (3, '20-0150', 'Sewer', 'COM', 'C1', 'R11', '200 Mill Road'),
    (4, '10-0099', 'Water', 'RES', 'C1', 'R07', '31 Elm Street'),
    (5, '20-0011', 'Water', 'COM', 'C2', 'R02', '9 Harbour Quay');
INSERT OR IGNORE INTO AccountDelinquency
    (AccountDelinquencyKey, AccountKey, Scheme, Milestone, DueDate, Hold, Balance, AssignedTo, Supervisor, Responsible) VALUES
    (101, 1, 'RES', 'NOTICE', '2026-12-20', 'N', 184.20, 'ann', 'bob', 'ann'),
    (102, 2, 'RES', 'SHUTOFF', '2026-12-15', 'N', 912.00, 'ann', 'bob', 'bob'),
    (103, 3, 'COM', 'LETTER', '2027-01-05', 'Y', 4310.75, 'bob', 'ann', 'bob'),
    (104, 4, 'RES', 'DOORHANG', '2026-12-18', 'N', 45.10, 'ann', 'bob', 'ann'),
    (105, 5, 'COM', 'CALL', '2026-12-30', 'N', 1250.00, 'bob', 'ann', 'ann');
