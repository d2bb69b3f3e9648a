-- Schema for the scheme's database (MariaDB, run with lower_case_table_names=1, since the code
-- names tables in mixed case). Loaded into an empty database by scripts/db.sh.

CREATE TABLE employee (
    EmployeeID INT AUTO_INCREMENT PRIMARY KEY,
    FirstName VARCHAR(100) NOT NULL DEFAULT '',
    LastName VARCHAR(100) NOT NULL DEFAULT '',
    UserName VARCHAR(100) NOT NULL,
    Password VARCHAR(255) NOT NULL DEFAULT '',
    Active TINYINT(1) NOT NULL DEFAULT 1,
    Role INT NOT NULL DEFAULT 0
);

CREATE TABLE employeesalt (
    EmployeeID INT PRIMARY KEY,
    SaltValue VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE person (
    PersonID INT AUTO_INCREMENT PRIMARY KEY,
    FirstName VARCHAR(100) NOT NULL DEFAULT '',
    LastName VARCHAR(100) NOT NULL DEFAULT '',
    MiddleName VARCHAR(100) DEFAULT '',
    Prefix VARCHAR(20) DEFAULT '',
    Sufix VARCHAR(20) DEFAULT '',
    Email VARCHAR(255) DEFAULT '',
    Telephone VARCHAR(50) DEFAULT '',
    AddressLine1 VARCHAR(255) DEFAULT '',
    AddressLine2 VARCHAR(255) DEFAULT '',
    AddressLine3 VARCHAR(255) DEFAULT '',
    City VARCHAR(100) DEFAULT '',
    Postcode VARCHAR(20) DEFAULT '',
    Specialisms VARCHAR(500) DEFAULT '',
    Active TINYINT(1) NOT NULL DEFAULT 1,
    DOB DATE NULL,
    -- PersonController.SearchJson reads the date of birth under this name.
    DateOfBirth DATE AS (DOB) VIRTUAL
);

CREATE TABLE company (
    CompanyID INT AUTO_INCREMENT PRIMARY KEY,
    CompanyName VARCHAR(255) NOT NULL DEFAULT '',
    RegNo VARCHAR(50) DEFAULT '',
    Website VARCHAR(255) DEFAULT '',
    Telephone VARCHAR(50) DEFAULT '',
    Email VARCHAR(255) DEFAULT '',
    AddressLine1 VARCHAR(255) DEFAULT '',
    AddressLine2 VARCHAR(255) DEFAULT '',
    AddressLine3 VARCHAR(255) DEFAULT '',
    City VARCHAR(100) DEFAULT '',
    Postcode VARCHAR(20) DEFAULT ''
);

CREATE TABLE assessor (
    AssessorID INT AUTO_INCREMENT PRIMARY KEY,
    AssessorNumber VARCHAR(50) NOT NULL DEFAULT '',
    UserName VARCHAR(100) NOT NULL DEFAULT '',
    Password VARCHAR(512) NOT NULL DEFAULT '',
    PersonID INT NOT NULL DEFAULT 0,
    Email VARCHAR(255) DEFAULT '',
    Telephone VARCHAR(50) DEFAULT '',
    AddressLine1 VARCHAR(255) DEFAULT '',
    AddressLine2 VARCHAR(255) DEFAULT '',
    AddressLine3 VARCHAR(255) DEFAULT '',
    City VARCHAR(100) DEFAULT '',
    Postcode VARCHAR(20) DEFAULT '',
    CompanyId INT NOT NULL DEFAULT 0,
    Active TINYINT(1) NOT NULL DEFAULT 1,
    CertificateDate DATETIME NULL,
    DateJoined DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ZalrevioInsurance TINYINT(1) NOT NULL DEFAULT 0,
    PersonalAddressOnRegister TINYINT(1) NOT NULL DEFAULT 0,
    KEY (PersonID),
    KEY (AssessorNumber)
);

CREATE TABLE assessorsalt (
    AssessorID INT PRIMARY KEY,
    Saltvalue VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE assessorstatus (
    AssessorID INT PRIMARY KEY,
    SAP VARCHAR(20) DEFAULT '',
    Level3 VARCHAR(20) DEFAULT '',
    Level4 VARCHAR(20) DEFAULT '',
    Level5 VARCHAR(20) DEFAULT '',
    pub VARCHAR(20) DEFAULT '',
    SP3 VARCHAR(20) DEFAULT '',
    AC4 VARCHAR(20) DEFAULT ''
);

CREATE TABLE assessorqualification (
    AssessorId INT PRIMARY KEY,
    NOS3 TINYINT(1) NOT NULL DEFAULT 0,
    NOS4 TINYINT(1) NOT NULL DEFAULT 0,
    NOS5 TINYINT(1) NOT NULL DEFAULT 0,
    Pub TINYINT(1) NOT NULL DEFAULT 0,
    SAP TINYINT(1) NOT NULL DEFAULT 0,
    AC3 TINYINT(1) NOT NULL DEFAULT 0,
    AC4 TINYINT(1) NOT NULL DEFAULT 0,
    NOS3Apel TINYINT(1) NOT NULL DEFAULT 0,
    NOS4Apel TINYINT(1) NOT NULL DEFAULT 0,
    NOS5Apel TINYINT(1) NOT NULL DEFAULT 0,
    Sp3Apel TINYINT(1) NOT NULL DEFAULT 0,
    AC4Apel TINYINT(1) NOT NULL DEFAULT 0,
    DECApel TINYINT(1) NOT NULL DEFAULT 0,
    SAPApel TINYINT(1) NOT NULL DEFAULT 0,
    NOS3ApelDate DATETIME NULL,
    NOS4ApelDate DATETIME NULL,
    NOS5ApelDate DATETIME NULL,
    SP3ApelDate DATETIME NULL,
    AC4ApelDate DATETIME NULL,
    DECApelDate DATETIME NULL,
    SAPApelDate DATETIME NULL
);

CREATE TABLE persondocuments (
    DocumentID INT AUTO_INCREMENT PRIMARY KEY,
    AssessorID INT NOT NULL,
    PersonID INT NOT NULL DEFAULT 0,
    Photo TINYINT(1) NOT NULL DEFAULT 0,
    InsurancePolicy TINYINT(1) NOT NULL DEFAULT 0,
    CRB TINYINT(1) NOT NULL DEFAULT 0,
    ApplicationForm TINYINT(1) NOT NULL DEFAULT 0,
    codeOfConduct TINYINT(1) NOT NULL DEFAULT 0,
    QualificationCert TINYINT(1) NOT NULL DEFAULT 0,
    PassportLicence TINYINT(1) NOT NULL DEFAULT 0,
    -- EditAssessor updates the assessor's row through ON DUPLICATE KEY UPDATE.
    UNIQUE KEY (AssessorID),
    KEY (PersonID)
);

-- Kept per company and type, one row per save: no unique key on (CompanyID, InsuranceType).
-- The index serves GetAssessorInsurance's ORDER BY EndDate DESC, newest row first on a tie.
CREATE TABLE insurance (
    InsuranceID INT AUTO_INCREMENT PRIMARY KEY,
    CompanyID INT NOT NULL DEFAULT 0,
    InsuranceType VARCHAR(20) NOT NULL,
    StartDate DATETIME NULL,
    EndDate DATETIME NULL,
    InsurerName VARCHAR(255) DEFAULT '',
    PolicyNo VARCHAR(100) DEFAULT '',
    PIlimit VARCHAR(50) DEFAULT '',
    PLLimit VARCHAR(50) DEFAULT '',
    Cost DECIMAL(10,2) NULL,
    Active TINYINT(1) NOT NULL DEFAULT 1,
    KEY (CompanyID, InsuranceType, EndDate)
);

CREATE TABLE assessorstrands (
    Strandid INT AUTO_INCREMENT PRIMARY KEY,
    AssessorID INT NOT NULL,
    StrandType VARCHAR(50) NOT NULL,
    DateJoined DATETIME NULL,
    RenewalDate DATETIME NULL,
    PreviousRenewalDate DATETIME NULL,
    TrainedBy VARCHAR(255) DEFAULT '',
    Active TINYINT(1) NOT NULL DEFAULT 1,
    KEY (AssessorID)
);

CREATE TABLE assessornotes (
    NoteID INT AUTO_INCREMENT PRIMARY KEY,
    AssessorID INT NOT NULL,
    Title VARCHAR(255) NOT NULL DEFAULT '',
    Details TEXT,
    DateAdded DATETIME NULL,
    KEY (AssessorID)
);

CREATE TABLE suspensionreasons (
    SuspensionReasonID INT PRIMARY KEY,
    Reason VARCHAR(255) NOT NULL
);

CREATE TABLE assessorsuspensions (
    SuspensionID INT AUTO_INCREMENT PRIMARY KEY,
    AssessorId INT NOT NULL,
    SuspensionReason INT NOT NULL DEFAULT 0,
    DateSuspended DATETIME NULL,
    -- GetSuspensions reads and orders by these names.
    StartDate DATETIME AS (DateSuspended) VIRTUAL,
    Reason INT AS (SuspensionReason) VIRTUAL,
    EndDate DATETIME NULL,
    Status VARCHAR(50) DEFAULT '',
    KEY (AssessorId)
);

CREATE TABLE price (
    PriceID INT AUTO_INCREMENT PRIMARY KEY,
    CompanyID INT NOT NULL,
    StrandType VARCHAR(20) NOT NULL,
    Rate DOUBLE NOT NULL DEFAULT 0,
    Active TINYINT(1) NOT NULL DEFAULT 1,
    UNIQUE KEY (CompanyID, StrandType)
);

-- Lodgements are written by another system; this program reads them and cancels them.
CREATE TABLE lodgements (
    LodgementID INT AUTO_INCREMENT PRIMARY KEY,
    RRN VARCHAR(50) NOT NULL,
    UPRN VARCHAR(50) DEFAULT '',
    Country VARCHAR(50) DEFAULT '',
    ZalrevioNumber VARCHAR(50) DEFAULT '',
    LodgementStatus INT NOT NULL DEFAULT 1,
    CancelDate DATETIME NULL,
    KEY (RRN)
);

CREATE TABLE cancellations (
    CancellationID INT AUTO_INCREMENT PRIMARY KEY,
    LodgementID INT NOT NULL,
    UPRN VARCHAR(50) DEFAULT '',
    Country VARCHAR(50) DEFAULT '',
    RRN VARCHAR(50) DEFAULT '',
    DateCancelled DATETIME NULL,
    EacertificateNO VARCHAR(50) DEFAULT '',
    Reason VARCHAR(500) DEFAULT '',
    Staff VARCHAR(100) DEFAULT ''
);

-- Seed: the first staff account (user admin, password ChangeMe123; the password is stored as
-- Helpers.EncodePassword(password, salt)) and the suspension reasons.
INSERT INTO employee (EmployeeID, FirstName, LastName, UserName, Password, Active, Role)
VALUES (1, 'Scheme', 'Administrator', 'admin', 'w5WhHKTCGzhEpysIwBe9/INBTGqk45h2lDPv0r3/2lM=', 1, 1);
INSERT INTO employeesalt (EmployeeID, SaltValue) VALUES (1, 'U2VlZEFkbWluU2FsdDAxMg==');

INSERT INTO suspensionreasons (SuspensionReasonID, Reason) VALUES
(1, 'General Complaint'),
(2, 'Suspended by other scheme'),
(3, 'Revoked by other scheme'),
(4, 'Not Lodged for 12 Months'),
(5, 'Additional membership cancelled'),
(6, 'Certified In error'),
(7, 'Financial'),
(8, 'Unhappy with the Level of Service'),
(9, 'Left the Company/Industry'),
(10, 'Breach of the Conduct of Conduct'),
(11, 'Failure to supply a valid Basic Disclosure'),
(12, 'Audit - Complaint'),
(13, 'Unhappy with current fees'),
(14, 'Other');
